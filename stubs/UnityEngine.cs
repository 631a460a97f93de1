// Stand-in for the Unity engine (UnityEngine): a plain world of GameObjects in one process, with no scene,
// renderer or physics. Positions follow their parents by translation only; rotations are kept, not applied.
// Unity's messages are called by name: Awake from AddComponent, OnDestroy from Destroy, and LateUpdate on
// every live component from MonoBehaviour.PassFrame, which the host calls to let one frame pass.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        // Every caller destroys a GameObject.
        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.DestroyNow();
        }

        public static T[] FindObjectsOfType<T>()
            where T : Object
        {
            return GameObject.Live
                .SelectMany(gameObject => gameObject.GetComponents<Object>().Prepend(gameObject))
                .OfType<T>()
                .ToArray();
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.destroyed;
            bool bGone = b is null || b.destroyed;

            if (aGone || bGone)
            {
                return aGone && bGone;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Live.Add(this);
        }

        public int layer { get; set; }

        public Transform transform { get; }

        public T AddComponent<T>()
            where T : Component, new()
        {
            T component = Attach(new T());
            // Only Awake is sent; Unity also sends OnEnable right after it and Start before the
            // component's first Update.
            SendMessage(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return GetComponents<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.Where(component => component != null).OfType<T>().ToArray();
        }

        internal static void SendMessage(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(
                methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                System.Type.EmptyTypes);

            method?.Invoke(component, null);
        }

        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            // Unity's Destroy waits until the end of the current frame; this one tears the object
            // down at once, children first, and a second call does nothing.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                transform.GetChild(i).gameObject.DestroyNow();
            }

            foreach (Component component in components.ToArray())
            {
                SendMessage(component, "OnDestroy");
                component.destroyed = true;
            }

            transform.SetParent(null, false);
            destroyed = true;
            Live.Remove(this);
        }

        private T Attach<T>(T component)
            where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.GetComponent<T>();

                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.SelfAndDescendants()
                .SelectMany(current => current.gameObject.GetComponents<T>())
                .ToArray();
        }
    }

    public class MonoBehaviour : Component
    {
        // Runs the coroutine through at once.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }

        // The host lets one frame pass: LateUpdate on every live component.
        public static void PassFrame()
        {
            foreach (GameObject gameObject in GameObject.Live.ToArray())
            {
                foreach (Component component in gameObject.GetComponents<Component>())
                {
                    if (component != null)
                    {
                        GameObject.SendMessage(component, "LateUpdate");
                    }
                }
            }
        }
    }

    public sealed class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 lossyScale
        {
            get
            {
                if (parent == null)
                {
                    return localScale;
                }

                // Scale is the per-axis product up the chain, e.g. a parent of 2 and a child of
                // 0.5 give 1; in Unity rotations also bend lossyScale, which this ignores.
                Vector3 parentScale = parent.lossyScale;
                return new Vector3(parentScale.x * localScale.x, parentScale.y * localScale.y, parentScale.z * localScale.z);
            }
        }

        public Vector3 position
        {
            get
            {
                return parent == null ? localPosition : parent.position + localPosition;
            }
            set
            {
                localPosition = parent == null ? value : value - parent.position;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // Every caller keeps the local values (worldPositionStays false).
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            return children.SelectMany(child => child.SelfAndDescendants()).Prepend(this);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)System.Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    // Kept as its Euler angles: nothing here rotates.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => default;

        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion { eulerAngles = euler };
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f)
        {
            return (int)System.Math.Round(f);
        }

        public static float Abs(float f)
        {
            return System.Math.Abs(f);
        }

        public static int Abs(int value)
        {
            return System.Math.Abs(value);
        }
    }

    public class Mesh : Object
    {
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public sealed class BoxCollider : Component
    {
        public Vector3 size;
        public Vector3 center;
        public bool isTrigger;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class MeshRenderer : Component
    {
        public Material[] sharedMaterials;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public Rendering.LightProbeUsage lightProbeUsage;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage;
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Material sharedMaterial;
        public bool flipX;
        public bool flipY;
        public int sortingLayerID;
        public int sortingOrder;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public enum LightProbeUsage
    {
        Off,
        BlendProbes
    }

    public enum ReflectionProbeUsage
    {
        Off,
        BlendProbes
    }
}
