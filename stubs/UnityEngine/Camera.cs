// Plain stand-in for Unity's Camera: a perspective projection onto the screen, no rendering (written from what the game's scripts call).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        /// <summary>
        /// Always the whole target or screen, whereas Unity scales this by the camera's viewport
        /// rect.
        /// </summary>
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; } }

        float TanHalfFov { get { return System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Screen (0,0) is bottom-left; z is the distance in front of the camera along its forward.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = position.x / pixelWidth * 2 - 1, ny = position.y / pixelHeight * 2 - 1;
            var local = new Vector3(nx * TanHalfFov * aspect * position.z, ny * TanHalfFov * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = local.z;
            return new Vector3((local.x / (z * TanHalfFov * aspect) + 1) * 0.5f * pixelWidth, (local.y / (z * TanHalfFov) + 1) * 0.5f * pixelHeight, z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }
    }
}
