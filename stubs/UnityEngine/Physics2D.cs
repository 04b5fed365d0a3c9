// Stand-in for the Unity engine's 2D physics (UnityEngine), just enough for the game to play:
// circle bodies move by their velocity, bounce off solid colliders, enter triggers, and rays find
// the nearest colliders. Bodies do not hit each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only Impulse exists in this stub; Unity's enum also has Force.
    /// </summary>
    public enum ForceMode2D
    {
        Impulse,
    }

    /// <summary>
    /// A body in this stub has no mass, drag or gravity and moves only by its velocity, unlike
    /// Unity, whose dynamic bodies fall under a gravity scale of 1 by default.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }

        /// <summary>An impulse on a body of mass 1 adds to its velocity.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity += force; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    /// <summary>
    /// Carries no data in this stub, unlike Unity, where it gives the other collider, the contacts
    /// and the relative velocity.
    /// </summary>
    public class Collision2D
    {
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        /// <summary>
        /// Distance is internal and there is no collider field, unlike Unity, where both are
        /// public.
        /// </summary>
        internal float distance;
    }

    public static class Physics2D
    {
        /// <summary>What each body touched in its last sub-step, so that enter messages go once per entry.</summary>
        internal static readonly Dictionary<Rigidbody2D, HashSet<Collider2D>> Contacts = new Dictionary<Rigidbody2D, HashSet<Collider2D>>();

        private static bool Live(Collider2D c) => c && c.enabled && c.gameObject.activeInHierarchy;

        internal static void Step(float dt)
        {
            foreach (var behaviour in Engine.Behaviours()) Engine.Send(behaviour, "FixedUpdate");
            var colliders = Engine.Components.OfType<Collider2D>().Where(c => Live(c) && !c.GetComponent<Rigidbody2D>()).ToList();
            foreach (var body in Engine.Components.OfType<Rigidbody2D>().Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                var ball = body.GetComponent<CircleCollider2D>();
                // Sub-steps of at most half a radius, so that a ball never passes through a block.
                var steps = Math.Max(1, Mathf.CeilToInt(body.velocity.magnitude * dt / (ball ? ball.radius / 2 : 1)));
                for (var i = 0; i < steps; i++)
                {
                    body.transform.position += (Vector3)(body.velocity * (dt / steps));
                    if (Live(ball)) Touch(body, ball, colliders);
                    else Contacts.Remove(body);
                }
            }
        }

        private static void Touch(Rigidbody2D body, CircleCollider2D ball, List<Collider2D> colliders)
        {
            if (!Contacts.TryGetValue(body, out var before)) before = new HashSet<Collider2D>();
            var now = new HashSet<Collider2D>();
            foreach (var other in colliders)
            {
                if (!Live(ball)) break;
                if (!Live(other) || !Overlap(ball, other, out var normal, out var depth)) continue;
                now.Add(other);
                if (!other.isTrigger)
                {
                    // Pushed out, and the velocity reflected on the contact normal.
                    body.transform.position += (Vector3)(normal * depth);
                    var along = Vector2.Dot(body.velocity, normal);
                    // Every solid contact reflects the velocity fully, whereas Unity bounces only
                    // as far as the physics material's bounciness allows.
                    if (along < 0) body.velocity -= 2 * along * normal;
                }
                if (before.Contains(other)) continue;
                if (other.isTrigger)
                {
                    ball.gameObject.SendMessage("OnTriggerEnter2D", other);
                    other.gameObject.SendMessage("OnTriggerEnter2D", ball);
                }
                else
                {
                    ball.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D());
                    other.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D());
                }
            }
            Contacts[body] = now;
        }

        private static bool Overlap(CircleCollider2D ball, Collider2D other, out Vector2 normal, out float depth)
        {
            // Positions, sizes and radii are used without the transform's scale or rotation and
            // without the collider's offset, all of which Unity applies.
            Vector2 offset = ball.transform.position - other.transform.position;
            if (other is CircleCollider2D circle)
            {
                normal = offset.magnitude > 0 ? offset.normalized : new Vector2(0, 1);
                depth = ball.radius + circle.radius - offset.magnitude;
                return depth > 0;
            }
            var half = ((BoxCollider2D)other).size / 2;
            var outside = offset - new Vector2(Mathf.Clamp(offset.x, -half.x, half.x), Mathf.Clamp(offset.y, -half.y, half.y));
            if (outside.magnitude > 0)
            {
                normal = outside.normalized;
                depth = ball.radius - outside.magnitude;
                return depth > 0;
            }
            // The centre is inside the box: out through the nearest side.
            var dx = half.x - Math.Abs(offset.x);
            var dy = half.y - Math.Abs(offset.y);
            normal = dx < dy ? new Vector2(offset.x < 0 ? -1 : 1, 0) : new Vector2(0, offset.y < 0 ? -1 : 1);
            depth = Math.Min(dx, dy) + ball.radius;
            return true;
        }

        /// <summary>Fills results with the nearest hits first; triggers are skipped unless the filter uses them.</summary>
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results)
        {
            var dir = direction.normalized;
            var hits = Engine.Components.OfType<Collider2D>()
                .Where(c => Live(c) && (contactFilter.useTriggers || !c.isTrigger))
                .Select(c => Cast(c, origin, dir)).Where(h => h.HasValue).Select(h => h.Value)
                .OrderBy(h => h.distance).Take(results.Length).ToArray();
            hits.CopyTo(results, 0);
            return hits.Length;
        }

        private static RaycastHit2D? Cast(Collider2D collider, Vector2 origin, Vector2 dir)
        {
            Vector2 at = collider.transform.position;
            var normal = dir * -1;
            float enter;
            if (collider is CircleCollider2D circle)
            {
                var m = origin - at;
                var b = Vector2.Dot(m, dir);
                var c = m.sqrMagnitude - circle.radius * circle.radius;
                var disc = b * b - c;
                if ((c > 0 && b > 0) || disc < 0) return null;
                enter = Math.Max(0, -b - Mathf.Sqrt(disc));
                if (c > 0) normal = (origin + dir * enter - at).normalized;
            }
            else
            {
                var half = ((BoxCollider2D)collider).size / 2;
                float near = float.MinValue, far = float.MaxValue;
                var side = normal;
                for (var axis = 0; axis < 2; axis++)
                {
                    var o = axis == 0 ? origin.x - at.x : origin.y - at.y;
                    var d = axis == 0 ? dir.x : dir.y;
                    var h = axis == 0 ? half.x : half.y;
                    if (Math.Abs(d) < 1e-8f)
                    {
                        if (Math.Abs(o) > h) return null;
                        continue;
                    }
                    float t1 = (-h - o) / d, t2 = (h - o) / d;
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        side = axis == 0 ? new Vector2(d > 0 ? -1 : 1, 0) : new Vector2(0, d > 0 ? -1 : 1);
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near > far || far < 0) return null;
                // A ray that starts inside hits at its origin, facing back.
                enter = Math.Max(0, near);
                if (near >= 0) normal = side;
            }
            return new RaycastHit2D { point = origin + dir * enter, normal = normal, distance = enter };
        }
    }
}
