/*
 * Zooms the orthographic main camera with the scroll wheel and pans this object while the left
 * mouse button is dragged, pinning its height at a fixed value.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    public float dragSpeed = 2.0f;
    private Vector3 dragOrigin;
    public float targetSize = 0.0f;

    void LateUpdate()
    {
        targetSize -= Input.mouseScrollDelta.y;
        targetSize = Mathf.Clamp(targetSize, 3f, 7f);
        // The target size is clamped to 3–7, and the camera moves toward it by a deltaTime
        // fraction each frame; for example, size 7, target 3 and deltaTime 0.02 give 7 + (3 − 7) ×
        // 0.02 = 6.92.
        Camera.main.orthographicSize = Mathf.Clamp(Mathf.Lerp(Camera.main.orthographicSize, targetSize, Time.deltaTime), 3f, 7f);

        if (Input.GetMouseButtonDown(0))
        {
            dragOrigin = Input.mousePosition;
            return;
        }

        if (!Input.GetMouseButton(0)) return;

        // The offset is measured from where the button was pressed, not from the previous frame,
        // so holding the mouse still away from that point keeps the view moving at a steady rate.
        Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition - dragOrigin);
        Vector3 move = new Vector3(pos.x * dragSpeed, pos.y * dragSpeed, 0);

        transform.Translate(move);
        transform.position = new Vector3(transform.position.x, 4.94f, transform.position.z);
    }
}
