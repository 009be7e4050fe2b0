/*
 * Keeps the camera viewport at 16:9 by letterboxing or pillarboxing. The check runs every frame,
 * but the viewport is recomputed only when the screen size changes.
 */
using UnityEngine;

public class CameraAspectRatio : MonoBehaviour
{
    //PRIVATE
    private int ScreenSizeX = 0;
    private int ScreenSizeY = 0;

    void Start()
    {
        RescaleCamera();
    }

    void Update()
    {
        RescaleCamera();
    }

    private void RescaleCamera()
    {
        if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY)
        {
            return;
        }
        float targetaspect = 16.0f / 9.0f;
        // This is the window aspect relative to 16:9. 1920x1200 gives 1.6/1.778 = 0.9, so height
        // 0.9 and y 0.05, with bars top and bottom. 2560x1080 gives about 1.333, so width 0.75 and
        // x 0.125, with bars at the sides.
        float windowaspect = (float)Screen.width / (float)Screen.height / targetaspect;
        Camera camera = GetComponent<Camera>();
        if (windowaspect < 1.0f)
        {
            Rect rect = camera.rect;
            rect.width = 1f;
            rect.height = windowaspect;
            rect.x = 0f;
            rect.y = (1f - windowaspect) / 2f;
            camera.rect = rect;
        }
        else
        {
            float rheight = 1.0f / windowaspect;
            Rect rect = camera.rect;
            rect.width = rheight;
            rect.height = 1f;
            rect.x = (1f - rheight) / 2f;
            rect.y = 0f;
            camera.rect = rect;
        }
        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
    }
}
