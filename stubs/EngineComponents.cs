// Stand-in for the game engine's physics, camera, line, particle and audio components (UnityEngine).
// Physics: raycasts against axis-aligned box colliders, and rigidbodies that fall under gravity and land
// on the first collider below them; no other collision. Nothing is rendered and no sound is played:
// those components keep what they are told.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 min => transform.position + center - size / 2;
        internal Vector3 max => transform.position + center + size / 2;

        // slab test; a ray that starts inside the box does not hit it
        internal bool intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            normal = Vector3.zero;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float low = min[i] - origin[i], high = max[i] - origin[i];
                if (Math.Abs(direction[i]) < 1e-8f)
                {
                    if (low > 0 || high < 0) return false;
                    continue;
                }
                float t1 = (direction[i] > 0 ? low : high) / direction[i];
                float t2 = (direction[i] > 0 ? high : low) / direction[i];
                if (t1 > near)
                {
                    near = t1;
                    normal = Vector3.zero;
                    normal[i] = direction[i] > 0 ? -1 : 1;
                }
                far = Math.Min(far, t2);
            }
            distance = near;
            return near <= far && near >= 0;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            direction = direction.normalized;
            foreach (BoxCollider box in Engine.active<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.intersect(origin, direction, out float distance, out Vector3 normal) && distance <= maxDistance)
                {
                    maxDistance = distance;
                    hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, collider = box };
                    found = true;
                }
            }
            return found;
        }
    }

    public enum ForceMode
    {
        Force, Impulse
    }

    public class Rigidbody : Component
    {
        const float GRAVITY = -9.81f;

        public float mass = 1f;
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += mode == ForceMode.Impulse ? force / mass : force * (Time.fixedDeltaTime / mass);

        // one physics step: gravity, then the move; moving down, the body stops on the first collider below it
        internal void step()
        {
            velocity += Vector3.up * (GRAVITY * Time.fixedDeltaTime);
            Vector3 from = transform.position, to = from + velocity * Time.fixedDeltaTime;
            if (velocity.y < 0)
            {
                BoxCollider own = GetComponent<BoxCollider>();
                float foot = own ? own.center.y - own.size.y / 2 : 0f;
                float landing = float.NegativeInfinity;
                foreach (BoxCollider box in Engine.active<BoxCollider>())
                {
                    Vector3 min = box.min, max = box.max;
                    if (box.gameObject == gameObject || to.x < min.x || to.x > max.x || to.z < min.z || to.z > max.z) continue;
                    if (max.y <= from.y + foot + 1e-4f && max.y >= to.y + foot && max.y > landing) landing = max.y;
                }
                if (landing > float.NegativeInfinity)
                {
                    to.y = landing - foot;
                    velocity = new Vector3(velocity.x, 0, velocity.z);
                }
            }
            transform.position = to;
        }
    }

    public class SpringJoint : Component
    {
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 connectedAnchor;
        public float maxDistance;
        public float minDistance;
        public float spring;
        public float damper;
        public float massScale = 1f;
    }

    public class Camera : Component
    {
        public float fieldOfView = 60f;

        // no renderer here: every screen point lies at the camera
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position;
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        // as in the engine, an index past positionCount is refused
        public void SetPosition(int index, Vector3 position)
        {
            if (index < positions.Length) positions[index] = position;
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class ParticleSystem : Component
    {
        public float time;
        public bool isPlaying;

        public void Simulate(float t) => time = t;
        public void Play() => isPlaying = true;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool isPlaying;

        public void Play() => isPlaying = true;

        /// <summary>
        /// The body is empty in this stub, so the clip is neither played nor kept and the call
        /// leaves no trace. Unity plays the clip over the source's current sound without changing
        /// its clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
