/*
 * Shows frames per second from a smoothed frame time; each frame moves the average 10% toward the
 * latest delta.
 */
using UnityEngine;
using UnityEngine.UI;
namespace MireVio.Legacy;

public class fps : MonoBehaviour
{
    public Text fpsText;
    private float deltaTime;

    // Update is called once per frame
    void Update()
    {
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;
        fpsText.text = fps.ToString("#.0");
    }
}
