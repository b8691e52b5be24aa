/*
 * Shows frames per second from frame time smoothed one tenth toward each new frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class fps : MonoBehaviour
{
    public Text fpsText;

    private float deltaTime;
    private void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;
        fpsText.text = fps.ToString("#.0");

    }
}
