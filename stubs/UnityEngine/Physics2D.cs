// Stand-in for Unity's 2D physics as the game uses it: a point query over active, enabled box colliders.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        internal virtual bool Contains(Vector2 point) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override bool Contains(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position;
            float hw = System.Math.Abs(size.x * s.x) / 2f, hh = System.Math.Abs(size.y * s.y) / 2f;
            float cx = c.x + offset.x * s.x, cy = c.y + offset.y * s.y;
            return point.x >= cx - hw && point.x <= cx + hw && point.y >= cy - hh && point.y <= cy + hh;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only whether a collider contains origin is tested here, and direction is ignored;
        /// Unity's Raycast tests along the ray from origin in direction.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Collider2D best = null;
            foreach (Collider2D col in Object.FindObjectsOfType<Collider2D>())
            {
                if (col.enabled && col.Contains(origin) && (best == null || col.transform.position.z <= best.transform.position.z))
                    best = col;
            }
            return new RaycastHit2D { collider = best };
        }
    }
}
