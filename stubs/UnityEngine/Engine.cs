// Stand-in for the Unity engine (UnityEngine): renderers, effects, animation, camera, clock, keyboard,
// log and the editor attributes. Nothing is drawn or played; each keeps the state that it is given.
// The host program advances Time.time and holds the keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void SetInt(string name, int value) => ints[name] = value;

        public int GetInt(string name) => ints.TryGetValue(name, out var value) ? value : 0;
    }

    public class Renderer : Component
    {
        Material instanceMaterial;

        public bool enabled { get; set; } = true;
        public Material material => instanceMaterial ??= new Material();
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;

        /// <summary>
        /// Drops the trail drawn so far; nothing is drawn here.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class Animator : Component
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(int id, bool value) => bools[id] = value;

        public bool GetBool(int id) => bools.TryGetValue(id, out var value) && value;
    }

    /// <summary>
    /// Linear between its keys and clamped outside them.
    /// </summary>
    public class AnimationCurve
    {
        readonly float[] times, values;

        AnimationCurve(float[] times, float[] values)
        {
            this.times = times;
            this.values = values;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new[] { timeStart, timeEnd }, new[] { valueStart, valueEnd });

        public float Evaluate(float time)
        {
            if (time <= times[0])
            {
                return values[0];
            }

            for (var i = 1; i < times.Length; i++)
            {
                if (time <= times[i])
                {
                    return Mathf.Lerp(values[i - 1], values[i], (time - times[i - 1]) / (times[i] - times[i - 1]));
                }
            }

            return values[values.Length - 1];
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first camera of an active object tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.Live<Camera>().FirstOrDefault(camera => camera.gameObject.tag == "MainCamera");
    }

    /// <summary>
    /// A simulated clock: the host advances time by fixedDeltaTime each physics step.
    /// </summary>
    public static class Time
    {
        public static float time { get; set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public enum KeyCode
    {
        A,
        D,
        S,
        W,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    public static class Input
    {
        /// <summary>
        /// The keys that the host holds down.
        /// </summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void RemoveListener(UnityAction call) => listeners -= call;

        public void Invoke() => listeners?.Invoke();
    }
}
