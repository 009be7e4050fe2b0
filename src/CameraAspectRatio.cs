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

    /// <summary>
    /// Fits the viewport to 16:9, centred, recalculating only when the screen size changes.
    /// </summary>
    private void RescaleCamera()
    {
        if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY)
        {
            return;
        }
        float targetaspect = 16.0f / 9.0f;
        float windowaspect = (float)Screen.width / (float)Screen.height / targetaspect;
        Camera camera = GetComponent<Camera>();
        // Narrower than 16:9, so bars go top and bottom. Example: 1920x1200 gives 0.9, so height
        // 0.9 at y 0.05.
        if (windowaspect < 1.0f)
        {
            Rect rect2 = camera.rect;
            rect2.width = 1f;
            rect2.height = windowaspect;
            rect2.x = 0f;
            rect2.y = (1f - windowaspect) / 2f;
            camera.rect = rect2;
        }
        else
        {
            // Wider than 16:9, so bars go at the sides. Example: 2560x1080 gives 1.333, so width
            // 0.75 at x 0.125.
            float rheight = 1.0f / windowaspect;
            Rect rect3 = camera.rect;
            rect3.width = rheight;
            rect3.height = 1f;
            rect3.x = (1f - rheight) / 2f;
            rect3.y = 0f;
            camera.rect = rect3;
        }
        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
    }
}
