/*
 * Clones a camera's settings onto a new inactive camera and points it at a pooled temporary render
 * texture; pass that camera to ReleaseTarget to return the texture to the pool.
 */
using UnityEngine;

public static class CaptureCamera
{
    public static Camera InstantiateCopyOf(Camera templateCamera)
    {
        GameObject camObj = new GameObject("CaptureCamera", typeof(Camera));
        camObj.SetActive(false);

        Camera captureCamera = camObj.camera;

        //copy all of the exposed items from the old to the new
        captureCamera.CopyFrom(templateCamera);

        // Read after CopyFrom, so the texture size comes from the copied camera settings.
        captureCamera.targetTexture = RenderTexture.GetTemporary((int)captureCamera.pixelWidth, (int)captureCamera.pixelHeight);

        return captureCamera;
    }

    public static void ReleaseTarget(Camera captureCamera)
    {
        RenderTexture.ReleaseTemporary(captureCamera.targetTexture);
        captureCamera.targetTexture = null;
    }
}
