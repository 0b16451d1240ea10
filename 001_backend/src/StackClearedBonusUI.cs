using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds references to the counter text and the two bonus texts.
/// </summary>
public class StackClearedBonusUI : MonoBehaviour
{
    public Text CounterText;
    public Text FirstBonusText;
    public Text SecondBonusText;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
