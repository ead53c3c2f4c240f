// Stand-in for the Unity engine: a plain replacement holding only the members that the game's
// scripts call, so that they build and run outside the engine. Whoever plays the engine's part
// (the example, the tests) creates the objects and sends the messages the engine would send.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2 (float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator + (Vector2 a, Vector2 b)
        {
            return new Vector2 (a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator - (Vector2 a, Vector2 b)
        {
            return new Vector2 (a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator - (Vector2 a)
        {
            return new Vector2 (-a.x, -a.y);
        }

        public static Vector2 operator * (Vector2 a, float d)
        {
            return new Vector2 (a.x * d, a.y * d);
        }

        public static implicit operator Vector2 (Vector3 v)
        {
            return new Vector2 (v.x, v.y);
        }

        public static implicit operator Vector3 (Vector2 v)
        {
            return new Vector3 (v.x, v.y, 0);
        }

        public static Vector2 Lerp (Vector2 a, Vector2 b, float t)
        {
            return a + (b - a) * t;
        }

        public static float Distance (Vector2 a, Vector2 b)
        {
            var d = a - b;
            return Mathf.Sqrt (d.x * d.x + d.y * d.y);
        }

        public override string ToString ()
        {
            return string.Format ("({0:F2}, {1:F2})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 zero = new Vector3 (0, 0, 0);

        public Vector3 (float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float xMin;
        public float yMin;
        public float xMax;
        public float yMax;

        public Rect (float x, float y, float width, float height)
        {
            this.xMin = x;
            this.yMin = y;
            this.xMax = x + width;
            this.yMax = y + height;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Max (float a, float b)
        {
            return Math.Max (a, b);
        }

        public static float Sqrt (float f)
        {
            return (float)Math.Sqrt (f);
        }

        public static float Sin (float f)
        {
            return (float)Math.Sin (f);
        }

        public static float Cos (float f)
        {
            return (float)Math.Cos (f);
        }

        public static float Atan2 (float y, float x)
        {
            return (float)Math.Atan2 (y, x);
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random ();

        /// <summary>Restarts the sequence from a seed, so that a run can repeat.</summary>
        public static void InitState (int seed)
        {
            generator = new System.Random (seed);
        }

        /// <summary>A value from 0 to 1.</summary>
        public static float value {
            get { return (float)generator.NextDouble (); }
        }

        public static float Range (float min, float max)
        {
            return min + (max - min) * value;
        }
    }

    public static class Debug
    {
        public static void Log (object message)
        {
            Console.WriteLine (message);
        }
    }

    public static class Time
    {
        /// <summary>Set by whoever plays the engine; the engine's fixed step to begin with.</summary>
        public static float deltaTime = 0.02f;
    }

    [AttributeUsage (AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        bool destroyed;

        /// <summary>
        /// Destroys at once; a destroyed GameObject is sent OnDestroy first, and it and its
        /// components compare equal to null afterwards, as in the engine.
        /// </summary>
        public static void Destroy (Object obj)
        {
            var gameObject = obj as GameObject;
            if (gameObject != null) {
                gameObject.SendMessage ("OnDestroy");
                foreach (var component in gameObject.components) {
                    component.destroyed = true;
                }
            }
            obj.destroyed = true;
        }

        public static bool operator == (Object a, Object b)
        {
            var aIsNull = (object)a == null || a.destroyed;
            var bIsNull = (object)b == null || b.destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals (a, b);
        }

        public static bool operator != (Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals (object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode ()
        {
            return base.GetHashCode ();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component> ();

        /// <summary>Adds the component without sending it Awake: the caller sends the messages.</summary>
        public T AddComponent<T> () where T : Component, new()
        {
            var component = new T ();
            component.gameObject = this;
            components.Add (component);
            return component;
        }

        /// <summary>Calls the named method, private ones too, on each component that has it.</summary>
        public void SendMessage (string methodName)
        {
            foreach (var component in components.ToArray ()) {
                var method = component.GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                if (method != null) {
                    method.Invoke (component, null);
                }
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Held only so that the namespace exists; the scripts call none of it.</summary>
    public static class Assert
    {
    }
}
