/*
 * Helpers for UI layout: one converts a RectTransform to a screen-pixel Rect with a top-left
 * origin, and one walks up the hierarchy to the root Canvas.
 */
using UnityEngine;

namespace external
{
    public class UIUtils
    {

        /// <summary>
        /// 取得 UI 在螢幕上的實際大小(考慮到不同 Canvas 模式的轉換)
        /// </summary>
        public static Rect getRectPixel(RectTransform rectTransform, Canvas canvas)
        {
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order,
            // so index 1 is top-left and index 3 is bottom-right.
            Vector3[] corners = new Vector3[4];
            Vector3[] cornersConv = new Vector3[2];

            // 取得 UI 在世界座標中的四個角落的位置
            rectTransform.GetWorldCorners(corners);

            // 再將個角落的位置轉換成螢幕座標
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera || canvas.renderMode == RenderMode.WorldSpace)
            {
                cornersConv[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[1]);
                cornersConv[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[3]);
            }
            else
            {
                // For overlay canvases a null camera maps world points directly to screen space.
                cornersConv[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
                cornersConv[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
            }

            // 上下 Y 軸翻轉
            cornersConv[0].y = Screen.height - cornersConv[0].y;
            // After the flip the top-left corner has the smaller y, so the size is positive; e.g.
            // on a 1000-high screen, top 800 and bottom 600 become 200 and 400, giving y=200 and
            // height=200.
            cornersConv[1].y = Screen.height - cornersConv[1].y;

            return new Rect(cornersConv[0], cornersConv[1] - cornersConv[0]);
        }


        /// <summary>
        /// 取得最上層的 Canvas
        /// </summary>
        public static Canvas getRootCanvas(Transform obj)
        {
            // Returns the first ancestor canvas, or obj's own, that is a root, so nested canvases
            // are skipped; returns null if none is found.
            for (Transform t = obj; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();

                if (c != null)
                {
                    if (c.isRootCanvas)
                    {
                        return c;
                    }
                }
            }
            return null;
        }
    }
}
