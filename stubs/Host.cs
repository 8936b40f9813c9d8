// A plain stand-in for the Unity engine, not the engine itself: the host's part of running the
// scripts. Frames of 0.02 s of scaled time, each one a physics step, Update, then the due Invokes and
// coroutines; the simple 2D physics that the scene needs; time, input and the camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        internal class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public IEnumerator routine;
            public double at;
        }

        internal static readonly List<Timer> timers = new List<Timer>();
        internal static double now;

        /// <summary>Empties the scene, the pending Invokes and coroutines, and resets time.</summary>
        public static void Reset()
        {
            GameObject.all.Clear();
            timers.Clear();
            Physics2D.touching.Clear();
            Time.timeScale = 1;
        }

        /// <summary>Runs frames for that many seconds of scaled time, or until until() holds.</summary>
        public static void Run(float seconds, Func<bool> until = null)
        {
            for (double end = now + seconds - 1e-6; now < end && (until == null || !until());)
            {
                Frame();
            }
        }

        static void Frame()
        {
            // Every frame lasts exactly 0.02 s times timeScale here; in Unity, Time.deltaTime is
            // the measured length of the previous frame.
            Time.deltaTime = 0.02f * Time.timeScale;
            now += Time.deltaTime;
            Physics2D.Step(Time.deltaTime);
            foreach (var go in GameObject.all.ToList())
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (go.activeInHierarchy && behaviour.enabled && go.components.Contains(behaviour))
                    {
                        behaviour.Call("Update", null);
                    }
                }
            }
            foreach (var timer in timers.ToList())
            {
                if (timer.at <= now && timers.Remove(timer))
                {
                    if (timer.routine == null)
                    {
                        timer.owner.Call(timer.method, null);
                    }
                    else
                    {
                        Resume(timer);
                    }
                }
            }
        }

        /// <summary>Runs a coroutine to its next yield and schedules the step after it.</summary>
        internal static void Resume(Timer timer)
        {
            if (timer.routine.MoveNext() && timer.owner.gameObject.activeInHierarchy)
            {
                timer.at = now + (timer.routine.Current is WaitForSeconds wait ? wait.seconds - 1e-5 : 1e-7);
                timers.Add(timer);
            }
        }

        /// <summary>Drops the coroutines (and with all, the Invokes too) of the behaviours under go.</summary>
        internal static void Stop(GameObject go, bool all)
        {
            timers.RemoveAll(t => (all || t.routine != null) && t.owner.transform.IsUnder(go.transform));
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime;
    }

    /// <summary>
    /// A settable field here; in Unity, Input.mousePosition is a read-only property fed by the
    /// device.
    /// </summary>
    public static class Input
    {
        /// <summary>Set by the host; screen units are world units.</summary>
        public static Vector3 mousePosition;
    }

    public class Camera
    {
        public static readonly Camera main = new Camera();

        /// <summary>
        /// Returns the position unchanged. Unity maps pixel coordinates through the camera's
        /// projection, so only in this stub are screen units the same as world units.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Physics2D
    {
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>Every enabled collider of an active object, triggers too, that the segment crosses.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            Vector2 end = origin + direction.normalized * distance;
            // Hits come in scene order and carry only the collider. Unity's Physics2D.RaycastAll
            // sorts its hits by distance and also fills in point, normal and distance.
            return Colliders().Where(c => c.Crosses(origin, end)).Select(c => new RaycastHit2D { collider = c }).ToArray();
        }

        static List<Collider2D> Colliders() =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        /// <summary>
        /// Moves each body (a Rigidbody2D with an enabled circle) by its velocity, in steps of at most
        /// 0.05 units. A solid collider of an object without a body pushes it out and reflects its
        /// velocity, and a trigger sends OnTriggerEnter2D once when the overlap begins.
        /// </summary>
        internal static void Step(float dt)
        {
            var overlaps = new HashSet<(Collider2D, Collider2D)>();
            var colliders = Colliders();
            var others = colliders.Where(c => c.GetComponent<Rigidbody2D>() == null).ToList();
            // Only circles with a Rigidbody2D move, and they meet only colliders of objects
            // without one, with no gravity. In Unity a dynamic body falls under Physics2D.gravity
            // and also collides with other bodies.
            foreach (var circle in colliders.OfType<CircleCollider2D>())
            {
                var body = circle.GetComponent<Rigidbody2D>();
                if (body == null)
                {
                    continue;
                }
                int steps = Math.Max(1, (int)Math.Ceiling(body.velocity.magnitude * dt / 0.05f));
                for (int i = 0; i < steps && circle.enabled && circle.gameObject.activeInHierarchy; i++)
                {
                    circle.transform.position += (Vector3)(body.velocity * (dt / steps));
                    foreach (var other in others)
                    {
                        if (!other.enabled || !other.gameObject.activeInHierarchy || !circle.enabled)
                        {
                            continue;
                        }
                        Vector2 center = circle.transform.position;
                        Vector2 point = other.Closest(center);
                        Vector2 away = center - point;
                        float distance = away.magnitude;
                        if (distance >= circle.radius)
                        {
                            continue;
                        }
                        if (other.isTrigger)
                        {
                            if (overlaps.Add((circle, other)) && !touching.Contains((circle, other)))
                            {
                                circle.gameObject.Send("OnTriggerEnter2D", other);
                                other.gameObject.Send("OnTriggerEnter2D", circle);
                            }
                            continue;
                        }
                        Vector2 normal = distance > 0 ? away * (1 / distance) : body.velocity.normalized * -1;
                        float along = normal.x * body.velocity.x + normal.y * body.velocity.y;
                        if (along >= 0)
                        {
                            continue;
                        }
                        circle.transform.position = point + normal * circle.radius;
                        // The bounce here keeps the full speed; in Unity it depends on the
                        // colliders' physics materials.
                        body.velocity = body.velocity - normal * (2 * along);
                        var contacts = new[] { new ContactPoint2D { point = point } };
                        circle.gameObject.Send("OnCollisionEnter2D", new Collision2D { gameObject = other.gameObject, contacts = contacts });
                        other.gameObject.Send("OnCollisionEnter2D", new Collision2D { gameObject = circle.gameObject, contacts = contacts });
                    }
                }
            }
            // No OnTriggerExit2D or OnCollisionExit2D is ever sent; Unity sends them when a
            // contact ends.
            touching = overlaps;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public ContactPoint2D[] contacts;
        public Transform transform => gameObject.transform;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>The point of this collider nearest to p (p itself when inside).</summary>
        internal abstract Vector2 Closest(Vector2 p);

        internal abstract bool Crosses(Vector2 a, Vector2 b);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 center = transform.position;
            Vector2 away = p - center;
            return away.magnitude <= radius ? p : center + away.normalized * radius;
        }

        internal override bool Crosses(Vector2 a, Vector2 b)
        {
            Vector2 center = transform.position, ab = b - a, ac = center - a;
            float t = Math.Clamp((ab.x * ac.x + ab.y * ac.y) / Math.Max(ab.x * ab.x + ab.y * ab.y, 1e-9f), 0, 1);
            return (a + ab * t - center).magnitude <= radius;
        }
    }

    /// <summary>An axis-aligned box of size, centred on its object.</summary>
    public class BoxCollider2D : Collider2D
    {
        /// <summary>
        /// The box ignores its object's rotation and scale; Unity's BoxCollider2D follows both and
        /// also has an offset.
        /// </summary>
        public Vector2 size = new Vector2(1, 1);

        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 center = transform.position;
            return new Vector2(Math.Clamp(p.x, center.x - size.x / 2, center.x + size.x / 2),
                Math.Clamp(p.y, center.y - size.y / 2, center.y + size.y / 2));
        }

        internal override bool Crosses(Vector2 a, Vector2 b)
        {
            Vector2 center = transform.position;
            float enter = 0, leave = 1;
            return Slab(a.x, b.x, center.x, size.x, ref enter, ref leave) && Slab(a.y, b.y, center.y, size.y, ref enter, ref leave);
        }

        static bool Slab(float a, float b, float center, float size, ref float enter, ref float leave)
        {
            float min = center - size / 2, max = center + size / 2;
            if (Math.Abs(b - a) < 1e-9f)
            {
                return a >= min && a <= max;
            }
            float t1 = (min - a) / (b - a), t2 = (max - a) / (b - a);
            enter = Math.Max(enter, Math.Min(t1, t2));
            leave = Math.Min(leave, Math.Max(t1, t2));
            return enter <= leave;
        }
    }
}
