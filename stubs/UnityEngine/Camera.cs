// Stand-in for UnityEngine.Camera (orthographic projection between screen and world) and Ray.
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        /// <summary>
        /// The camera's rotation is ignored here, unlike Unity, which maps points through its full
        /// transform.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x / Screen.width * 2f - 1f) * HalfWidth,
                               p.y + (screen.y / Screen.height * 2f - 1f) * orthographicSize,
                               p.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            return new Vector3(((world.x - p.x) / HalfWidth + 1f) / 2f * Screen.width,
                               ((world.y - p.y) / orthographicSize + 1f) / 2f * Screen.height,
                               world.z - p.z);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)), Vector3.forward);
        }
    }
}
