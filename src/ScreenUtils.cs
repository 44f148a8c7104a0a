/*
 * Extension helpers that test a RectTransform's visibility by projecting its four world corners to
 * screen space through a camera, plus a frame-rate setter.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public static class ScreenUtils
{
    public static void setFrameRate(int rate)
    {
        Application.targetFrameRate = rate;
    }

    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) == 4;  // true if all 4 corners are visible
    }

    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return CountCornersVisibleFrom(rectTransform, camera) > 0;  // true if at least 1 corner is visible
    }

    /// <summary>
    /// Checks only the bottom edge: every corner's screen y must be at or above zero, whatever its
    /// x or the other edges.
    /// </summary>
    public static bool IsAllCornerAboveBottomOf(this RectTransform rectTransform, Camera camera)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        var screenSpaceCorners = corners.Select(
            t => camera.WorldToScreenPoint(t));
        return screenSpaceCorners.All(
            tempScreenSpaceCorner => tempScreenSpaceCorner.y >= 0);
    }

    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // The bounds are 2 pixels larger than the screen because Rect.Contains excludes xMax and
        // yMax. On a 1080-wide screen, a corner at x = 1080 counts, and so does any x up to just
        // under 1082. Contains reads only x and y, so a point's depth is not considered.
        Rect screenBounds = new Rect(0f, 0f, Screen.width + 2f, Screen.height + 2f); // Screen space bounds (assumes camera renders across the entire screen)
        Vector3[] objectCorners = new Vector3[4];
        rectTransform.GetWorldCorners(objectCorners);

        var txtScreenSpaceCorners = objectCorners.Select(t => camera.WorldToScreenPoint(t));
        return txtScreenSpaceCorners.Count(tempScreenSpaceCorner => screenBounds.Contains(tempScreenSpaceCorner));
    }
}
