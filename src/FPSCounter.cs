/*
 * Counts frames over unscaled time and, once the time reaches refreshRate, shows the average rate
 * as a whole number and starts a new window.
 */
using UnityEngine;
using TMPro;

public class FPSCounter : MonoBehaviour
{
    public TMP_Text fpsText;
    public float refreshRate = 0.5f;  // How often to update in seconds

    private float timer;
    private int frameCount;

    void Update()
    {
        frameCount++;
        timer += Time.unscaledDeltaTime;

        if (timer >= refreshRate)
        {
            // For example, 31 frames over 0.5 s gives 62 FPS.
            float fps = frameCount / timer;
            fpsText.text = Mathf.RoundToInt(fps) + " FPS";
            frameCount = 0;
            timer = 0f;
        }
    }
}
