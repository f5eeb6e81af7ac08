// Stand-in for the Unity engine (UnityEngine): CharacterController, an upright capsule moved by rays against the colliders.
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; } = 0.3f;
        public float slopeLimit { get; set; } = 45f;
        public float skinWidth { get; set; } = 0.08f;
        public bool isGrounded { get; private set; }

        // The capsule in world space: the bottom point, radius and height (scaled as Unity does, never rotated).
        void Capsul(out Vector3 alt, out float r, out float h)
        {
            Vector3 s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            h = Mathf.Max(height * Mathf.Abs(s.y), 2f * r);
            alt = transform.TransformPoint(center) - Vector3.up * (h * 0.5f);
        }

        public override Bounds bounds
        {
            get { Capsul(out Vector3 a, out float r, out float h); return new Bounds(a + Vector3.up * (h * 0.5f), new Vector3(2f * r, h, 2f * r)); }
        }

        internal override bool Kesis(Vector3 o, Vector3 d, float max, out RaycastHit hit)
        {
            hit = default;
            Capsul(out Vector3 alt, out float r, out float h);
            Vector3 a = alt + Vector3.up * r, b = alt + Vector3.up * (h - r);
            if ((NoktaDogru(o, a, b) - o).sqrMagnitude <= r * r) return false;
            float enIyi = float.PositiveInfinity;
            // The side of the cylinder, then the two end spheres.
            float qa = d.x * d.x + d.z * d.z;
            if (qa > 1e-12f)
            {
                float ox = o.x - a.x, oz = o.z - a.z, qb = ox * d.x + oz * d.z, qc = ox * ox + oz * oz - r * r, disk = qb * qb - qa * qc;
                if (disk >= 0f) { float t = (-qb - Mathf.Sqrt(disk)) / qa, y = o.y + d.y * t; if (t >= 0f && y >= a.y && y <= b.y) enIyi = t; }
            }
            foreach (var c in new[] { a, b })
            {
                Vector3 m = o - c; float qb = Vector3.Dot(m, d), qc = m.sqrMagnitude - r * r, disk = qb * qb - qc;
                if (disk >= 0f) { float t = -qb - Mathf.Sqrt(disk); if (t >= 0f && t < enIyi) enIyi = t; }
            }
            if (enIyi > max) return false;
            Vector3 p = o + d * enIyi;
            hit = new RaycastHit { point = p, normal = (p - NoktaDogru(p, a, b)).normalized, distance = enIyi };
            return true;
        }

        internal override bool Capsul(Vector3 a, Vector3 b, float r)
        {
            Capsul(out Vector3 alt, out float cr, out float h);
            Vector3 ca = alt + Vector3.up * cr, cb = alt + Vector3.up * (h - cr);
            foreach (var p in Ornekle(a, b, Mathf.Min(r, cr)))
                if ((NoktaDogru(p, ca, cb) - p).sqrMagnitude <= (r + cr) * (r + cr)) return true;
            return false;
        }

        static Vector3 NoktaDogru(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float k = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return a + ab * k;
        }

        // Horizontal motion is stopped by walls (faces steeper than slopeLimit above the step height) and slides
        // along them; vertical motion lands on the highest surface under the capsule, climbing up to stepOffset.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Etkin) return CollisionFlags.None;
            var cs = Physics.Kolliderler(Physics.AllLayers);
            cs.RemoveAll(c => c == this || c.transform.IsChildOf(transform));
            Capsul(out Vector3 alt, out float r, out float h);
            Vector3 bas = transform.position, ofset = alt - bas, p = alt;
            float deri = skinWidth, adim = Mathf.Min(stepOffset, h - r), egim = Mathf.Cos(slopeLimit * Mathf.Deg2Rad) - 1e-4f;
            var bayrak = CollisionFlags.None;

            Vector3 yatay = new Vector3(motion.x, 0f, motion.z);
            for (int i = 0; i < 3 && yatay.sqrMagnitude > 1e-12f; i++)
            {
                float L = yatay.magnitude;
                Vector3 yon = yatay / L, yan = new Vector3(-yon.z, 0f, yon.x);
                float serbest = float.PositiveInfinity; Vector3 n = Vector3.zero;
                foreach (float y in new[] { adim + 0.02f, h * 0.5f, h - 0.05f })
                    foreach (float k in new[] { -0.7f, 0f, 0.7f })
                    {
                        float on = r * Mathf.Sqrt(1f - k * k);
                        Vector3 o = p + Vector3.up * Mathf.Min(y, h - 0.01f) + yan * (r * k);
                        if (Physics.EnYakin(cs, o, yon, on + deri + L, out var hit) && hit.normal.y < egim && hit.distance - on - deri < serbest)
                        { serbest = hit.distance - on - deri; n = hit.normal; }
                    }
                if (serbest >= L) { p += yatay; break; }
                float git = Mathf.Max(0f, serbest);
                p += yon * git;
                bayrak |= CollisionFlags.Sides;
                n.y = 0f;
                Vector3 kalan = yon * (L - git);
                yatay = n.sqrMagnitude > 1e-8f ? kalan - n.normalized * Vector3.Dot(kalan, n.normalized) : Vector3.zero;
            }

            float dy = motion.y;
            if (dy > 0f)
            {
                // The head: rays up from the top sphere's centre.
                Vector3 tepe = p + Vector3.up * (h - r);
                if (Physics.EnYakin(cs, tepe, Vector3.up, r + deri + dy, out var hit))
                { dy = Mathf.Max(0f, hit.distance - r - deri); bayrak |= CollisionFlags.Above; }
                p.y += dy;
            }
            else
            {
                float zemin = float.NegativeInfinity;
                foreach (var k in new[] { Vector3.zero, Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
                    if (Physics.EnYakin(cs, p + k * (r * 0.6f) + Vector3.up * adim, Vector3.down, adim + deri - dy + 0.01f, out var hit))
                        zemin = Mathf.Max(zemin, hit.point.y);
                if (p.y + dy <= zemin + deri) { p.y = zemin + deri; bayrak |= CollisionFlags.Below; }
                else p.y += dy;
            }
            // Only the transform and isGrounded change here: no OnControllerColliderHit message is
            // sent for the surfaces touched, and no collisionFlags or velocity property keeps the
            // result, although Unity's CharacterController does all three.
            transform.position = p - ofset;
            isGrounded = (bayrak & CollisionFlags.Below) != 0;
            return bayrak;
        }
    }
}
