// Stand-in for the Unity engine: camera, gizmos, immediate GUI, physics, audio, meshes and
// materials. Art and sound are blank placeholders: plain values that nothing renders or plays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// The aspect is fixed at 16:9 here; Unity works it out from the screen or viewport unless
        /// a script sets it.
        /// </summary>
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, aspect = 16f / 9f, orthographicSize = 5f;
        public bool orthographic;

        public static Camera main
        {
            get { return GameObject.FindGameObjectsWithTag("MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }
    }

    public static class Gizmos
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
            // Prints to the console here instead of drawing in the Scene view as Unity does.
            Console.WriteLine("Gizmo wire cube: center " + center + " size " + size + "\n" + matrix);
        }

        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect)
        {
            Console.WriteLine(FormattableString.Invariant($"Gizmo frustum: center {center} fov {fov} range {minRange}..{maxRange} aspect {aspect:F3}\n{matrix}"));
        }
    }

    public static class GUI
    {
        public static List<string> labels = new List<string>();

        /// <summary>
        /// Only records the text; Unity draws it on screen during OnGUI.
        /// </summary>
        public static void Label(Rect position, string text) { labels.Add(text); }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;

        /// <summary>
        /// Mass counts as 1 here and nothing adds gravity or drag; a Unity Rigidbody divides the
        /// force by its mass and falls under gravity by default.
        /// </summary>
        public void AddForce(Vector3 force) { velocity = velocity + force * Engine.step; }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
        public void AddTorque(Vector3 torque) { angularVelocity = angularVelocity + torque * Engine.step; }

        internal void Move(float dt)
        {
            transform.position = transform.position + velocity * dt;
            Vector3 turn = angularVelocity * (dt * 180f / (float)Math.PI);
            transform.rotation = Quaternion.Euler(turn.x, turn.y, turn.z) * transform.rotation;
        }
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        /// Hits the nearest sphere collider in front of the origin; one the ray starts inside is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction * (1f / direction.magnitude);
            foreach (SphereCollider s in Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<SphereCollider>()).Where(s => s != null))
            {
                Vector3 toCenter = s.transform.position - origin;
                float along = Vector3.Dot(toCenter, d), offSq = Vector3.Dot(toCenter, toCenter) - along * along, r2 = s.radius * s.radius;
                if (toCenter.magnitude <= s.radius || along < 0 || offSq > r2) continue;
                float distance = along - (float)Math.Sqrt(r2 - offSq);
                if (distance <= maxDistance && distance < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = s, distance = distance };
            }
            return hitInfo.collider != null;
        }
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, isPlaying;
        public AudioClip lastOneShot;

        /// <summary>
        /// isPlaying stays true until Stop here, whereas in Unity it turns false once a non-looping
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material() { }
        public Material(Material source) { color = source.color; colors = new Dictionary<string, Color>(source.colors); }

        public void SetColor(string name, Color value) { colors[name] = value; }
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class TrailRenderer : Renderer { }
}
