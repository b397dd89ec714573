/*
 * Draws a straight line of a given color and pixel width with the immediate-mode GUI, either
 * between two screen points or between two world points projected through a camera, so it has to
 * run inside OnGUI.
 */
using UnityEngine;

public class DrawLine : MonoBehaviour {

    public static Texture2D   lineTex;

    public static void Draw(Camera cam, Vector3 pointA, Vector3 pointB, Color color, float width)
    {
        Vector2 v2pointA = Vector2.zero;
        Vector2 v2pointB;
        v2pointA.x = cam.WorldToScreenPoint(pointA).x;
        // WorldToScreenPoint measures y up from the bottom, while GUI space measures y down from
        // the top, so y is flipped against Screen.height.
        v2pointA.y = Screen.height - cam.WorldToScreenPoint(pointA).y;
        v2pointB = Vector2.zero;
        v2pointB.x = cam.WorldToScreenPoint(pointB).x;
        v2pointB.y = Screen.height - cam.WorldToScreenPoint(pointB).y;
        Draw(v2pointA, v2pointB, color, width);
    }
    public static void Draw(Vector2 pointA, Vector2 pointB, Color color, float width) {

        // Points are truncated to whole pixels before the angle and length are computed.
        pointA.x = (int)pointA.x;
        pointA.y = (int)pointA.y;

        pointB.x = (int)pointB.x;
        pointB.y = (int)pointB.y;

        // A 1×1 texture is created once and reused for every line; GUI.color tints it when it is
        // drawn.
        if (!lineTex) {
            lineTex = new Texture2D(1,1);            
        }
        Color savedColor = GUI.color;
        GUI.color = color;
        Matrix4x4 matrixBackup = GUI.matrix;

        // Angle from A to B in degrees; for A(0,0) and B(10,10) it is 45.
        float angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * 180 / Mathf.PI;
        var length = (pointA - pointB).magnitude;

        // Rotates the GUI matrix about A, so a horizontal rect that starts at A and is `length`
        // long lies along AB. The matrix and color are restored afterwards.
        GUIUtility.RotateAroundPivot(angle, pointA);
        GUI.DrawTexture(new Rect(pointA.x, pointA.y, length, width), lineTex);
        GUI.matrix = matrixBackup;
        GUI.color = savedColor;
    }
}
