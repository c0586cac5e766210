/*
 * Draws the frame time and frame rate in the screen's top-left corner, smoothing the frame time in
 * Update and drawing the text in OnGUI.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    public Color textColor;
    public int iTextScale = 1;
       
    void Update()
    {
        // Moves the average a tenth toward each new unscaled frame time, so a paused timescale
        // still reads correctly.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);

        style.alignment = TextAnchor.UpperLeft;
        // Integer math: a 1080-pixel screen gives 21, then scaled; an average of 0.02 seconds
        // shows "20.0 ms (50 fps)".
        style.fontSize = h * 2 / 100 * iTextScale;
        style.normal.textColor = textColor;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
