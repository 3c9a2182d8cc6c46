/*
 * Draws the attached camera's view volume as an editor gizmo: a wire box for orthographic cameras
 * and a frustum otherwise, both placed at the camera's pose without its scale.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFrustumGizmo : MonoBehaviour
{
    public virtual void OnDrawGizmos()
    {
        Matrix4x4 defaultMatrix = Gizmos.matrix;
        Camera cam = GetComponent<Camera>();

        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        if (cam.orthographic)
        {
            float spread = cam.farClipPlane - cam.nearClipPlane;
            // The box is centred midway between the clip planes, so near 1 and far 11 give a
            // centre of 6 and a depth of 10.
            float center = (cam.farClipPlane + cam.nearClipPlane) * 0.5f;

            Gizmos.DrawWireCube(new Vector3(0, 0, center), new Vector3(cam.orthographicSize * 2 * cam.aspect, cam.orthographicSize * 2, spread));
        }
        else
        {
            Gizmos.DrawFrustum(Vector3.zero, cam.fieldOfView, cam.farClipPlane, cam.nearClipPlane, cam.aspect);
        }

        // Restoring the saved matrix keeps this gizmo's transform from shifting any gizmos drawn
        // after it.
        Gizmos.matrix = defaultMatrix;
    }
}
