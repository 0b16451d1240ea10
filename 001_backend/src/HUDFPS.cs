/*
 * Holds the settings and counters for an on-screen frame-rate display: a start rectangle, color
 * and drag options, a decimal count and a refresh interval.
 */
using UnityEngine;

[AddComponentMenu("Utilities/HUDFPS")]
public class HUDFPS : MonoBehaviour
{
    public Rect startRect = new Rect(10f, 10f, 75f, 50f);
    public bool updateColor = true;
    public bool allowDrag = true;
    public int nbDecimal = 1;
    public float updateInterval = 0.5f;
    public bool disableGUI;
    /// <summary>
    /// accum, frames and timeleft are the running sums for each update interval.
    /// </summary>
    private float accum;
    private int frames;
    private float timeleft;
    private Color color;
    private string sFPS;
    private GUIStyle style;
}
