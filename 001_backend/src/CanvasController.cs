/*
 * Styles buttons at Start: Buttons[1] is tinted green and Buttons[2] blue, Buttons[2] is hidden,
 * and each click of Buttons[1] adds a new child canvas under it. Buttons needs at least three
 * entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasController : MonoBehaviour
{
    public Transform Theme;
    public Button[] Buttons;

    // Use this for initialization

    void Start()
    {
        highLight();
        ColorChange();
        Buttons[1].onClick.AddListener(spawnEmptyCanvas);
    }

    private void ChangeButtonColor(Button button, Color color)
    {
        // ColorBlock is a struct, so the changed copy must be assigned back.
        ColorBlock colorBlock = button.colors;
        colorBlock.normalColor = color;
        button.colors = colorBlock;
    }

    private void ColorChange()
    {
        ChangeButtonColor(Buttons[1], Color.green);
    }

    private void highLight()
    {
        ChangeButtonColor(Buttons[2], Color.blue);

        Buttons[2].gameObject.SetActive(false);
    }

    private void spawnEmptyCanvas()
    {
        // Every click adds another "BlockCanvas" object; the earlier ones are never removed.
        var go = new GameObject("BlockCanvas", typeof(Canvas));

        go.AddComponent<CanvasGroup>();

        go.transform.SetParent(Buttons[1].transform, false);
    }
}
