/*
 * Visibility checks: one tests a Renderer's bounds against a camera's view frustum, and two test a
 * RectTransform's corners against the screen in pixels.
 */
using UnityEngine;

public static class RendererExtensions
{
    public static bool IsVisibleFrom(this Renderer renderer, Camera camera)
    {
        // True when the world-space bounding box intersects or lies inside the six frustum planes.
        return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(camera), renderer.bounds);
    }
    public static bool IsPartlyVisible(this RectTransform rectTransform, Camera camera)
    {
        bool result = false;

        // Corners are built as position plus or minus half the size, so position is treated as the
        // rect's centre.
        Vector2 position = rectTransform.GetPosition(CoordinateSystem.ScreenSpacePixels, true);
        Vector2 size = rectTransform.GetSize(CoordinateSystem.ScreenSpacePixels) * 0.5f;

        Vector2[] corners = new Vector2[4]
        {
            new Vector2(position.x - size.x, position.y - size.y),
            new Vector2(position.x - size.x, position.y + size.y),
            new Vector2(position.x + size.x, position.y - size.y),
            new Vector2(position.x + size.x, position.y + size.y),
        };

        // Rect.Contains includes the lower edges and excludes the upper ones, so a corner exactly
        // at Screen.width or Screen.height counts as off screen.
        Rect rectangle = new Rect(0, 0, Screen.width, Screen.height);
        int cornersVisible = 0;

        for (int i = 0; i < corners.Length; i++)
        {
            if (rectangle.Contains(corners[i]))
            {
                cornersVisible++;
            }
        }

        // Only corners are checked, so at least one of the four must land on screen. Example: a
        // 100×50 rect centred at (0,0) has only its (50,25) corner inside, which gives true.
        if (cornersVisible > 0)
        {
            result = true;
        }

        return result;
    }
    /// <summary>
    /// Same corner test as IsPartlyVisible, but returns how many corners are on screen, 0 to 4.
    /// </summary>
    public static int VisibleCorners(this RectTransform rectTransform, Camera camera)
    {
        Vector2 position = rectTransform.GetPosition(CoordinateSystem.ScreenSpacePixels, true);
        Vector2 size = rectTransform.GetSize(CoordinateSystem.ScreenSpacePixels) * 0.5f;

        Vector2[] corners = new Vector2[4]
        {
            new Vector2(position.x - size.x, position.y - size.y),
            new Vector2(position.x - size.x, position.y + size.y),
            new Vector2(position.x + size.x, position.y - size.y),
            new Vector2(position.x + size.x, position.y + size.y),
        };

        Rect rectangle = new Rect(0, 0, Screen.width, Screen.height);
        int cornersVisible = 0;

        for (int i = 0; i < corners.Length; i++)
        {
            if (rectangle.Contains(corners[i]))
            {
                cornersVisible++;
            }
        }

        return cornersVisible;
    }
}
