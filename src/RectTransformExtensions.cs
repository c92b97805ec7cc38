using UnityEngine;

public enum CoordinateSystem { ScreenSpacePixels }

public static class RectTransformExtensions
{
    /// <summary>
    /// The rect's centre, or its pivot when centre is false, in the given coordinates.
    /// </summary>
    public static Vector2 GetPosition(this RectTransform rectTransform, CoordinateSystem system, bool centre)
    {
        if (!centre)
        {
            return rectTransform.position;
        }

        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        return (corners[0] + corners[2]) * 0.5f;
    }

    public static Vector2 GetSize(this RectTransform rectTransform, CoordinateSystem system)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        return corners[2] - corners[0];
    }
}
