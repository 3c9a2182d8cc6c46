using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFrustumGizmo : MonoBehaviour
{
    public virtual void OnDrawGizmos()
    {
        Matrix4x4 defaultMatrix = Gizmos.matrix;

        // Draw in the camera's local space so the frustum follows its position and rotation.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        if (Camera.main.orthographic)
        {
            // An orthographic view volume is a box whose depth runs from the near to the far
            // plane, centred between them.
            float spread = Camera.main.farClipPlane - Camera.main.nearClipPlane;
            float center = (Camera.main.farClipPlane + Camera.main.nearClipPlane) * 0.5f;

            Gizmos.DrawWireCube(new Vector3(0, 0, center), new Vector3(Camera.main.orthographicSize * 2 * Camera.main.aspect, Camera.main.orthographicSize * 2, spread));
        }
        else
        {
            Gizmos.DrawFrustum(Vector3.zero, Camera.main.fieldOfView, Camera.main.farClipPlane, Camera.main.nearClipPlane, Camera.main.aspect);
        }

        // Restore the matrix so later gizmos are not drawn in this camera's space.
        Gizmos.matrix = defaultMatrix;
    }
}
