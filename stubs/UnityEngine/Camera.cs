// Stand-in for Unity's Camera: a perspective projection from the transform's pose, fieldOfView
// (vertical, degrees) and the screen's aspect (1080×1920). Camera.main is the first enabled camera
// tagged "MainCamera" among the live, active objects.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindLive<Camera>(false))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>x, y in 0..1 across the view (0,0 bottom left); z = depth in world units in front
        /// of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = Screen.width / (float)Screen.height;
            float depth = v.z;
            float d = System.Math.Abs(depth) < 1e-6f ? 1e-6f : depth;
            float ndcX = v.x / (d * tanHalf * aspect);
            float ndcY = v.y / (d * tanHalf);
            return new Vector3((ndcX + 1f) * 0.5f, (ndcY + 1f) * 0.5f, depth);
        }

        /// <summary>As WorldToViewportPoint, in screen pixels.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * Screen.width, vp.y * Screen.height, vp.z);
        }
    }
}
