/*
 * Rescales a model and moves it relative to its own bounds. The camera itself is not moved; the
 * computed distance is only checked for NaN.
 */
using UnityEngine;
using TriLibCore.Extensions;
using MireVio;

public static class CameraExtensions2
{
    public static void FitToBounds2(this Camera camera, GameObject gameObject, float distance, bool resizeObject = true)
    {
        var bounds = gameObject.CalculateBounds();
        if (resizeObject)
        {
            // Multiplying by 10 / extent length makes the new extent length 10. For example,
            // extents of length 2 give a scale factor of 5. The bounds are then recomputed.
            gameObject.transform.localScale *= 10f / bounds.extents.magnitude;
            bounds = gameObject.CalculateBounds();
        }
        var newDistance = bounds.extents.magnitude / (2 * Mathf.Tan(0.5f * camera.fieldOfView * Mathf.Deg2Rad)) * distance;
        if (!float.IsNaN(newDistance))
        {
            gameObject.transform.position =
                new Vector3(-bounds.center.x, -bounds.center.y, -bounds.center.z);
        }
    }
}
