// Stand-in for the Unity engine, not its code: the members JQPadController calls, and the host's frame step.
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine;

public class Object
{
    public string name;
    private bool destroyed;
    public static implicit operator bool(Object o) => o != null && !o.destroyed;

    /// <summary>
    /// Unity defers destruction until after the current frame's updates. This stub instead marks
    /// the object dead and calls its OnDestroy at once.
    /// </summary>
    public static void Destroy(Object o)
    {
        o.destroyed = true;
        o.GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(o, null);
    }
}

public class MonoBehaviour : Object { }
public struct Vector3 { public float y; }
public class Transform : Object { public Vector3 position; }
public enum WrapMode { Default, ClampForever }
public enum PlayMode { StopSameLayer }
public enum AnimationCullingType { AlwaysAnimate }

public class AnimationState
{
    public string name;
    public float length, speed = 1, normalizedTime, weight;
    public WrapMode wrapMode;
    public bool enabled;
}

public class Animation : Object
{
    internal static readonly List<Animation> all = new();
    private readonly Dictionary<string, AnimationState> states = new();
    public AnimationCullingType cullingType;
    public Animation() => all.Add(this);
    public AnimationState this[string clip] => states.TryGetValue(clip, out var s) ? s : null;
    public void AddClip(string clip, float length) => states[clip] = new AnimationState { name = clip, length = length };
    public void Play(string clip, PlayMode mode) => this[clip].enabled = true;
    /// <summary>
    /// This is empty here, whereas Unity's Sample applies the current animation state to the model.
    /// </summary>
    public void Sample() { }

    internal void Step(float dt)
    {
        foreach (var s in states.Values)
        {
            if (!s.enabled) continue;
            s.normalizedTime += dt * s.speed / s.length;
            if (s.wrapMode == WrapMode.ClampForever) s.normalizedTime = Mathf.Clamp01(s.normalizedTime);
        }
    }
}

public static class Time
{
    public static float unscaledTime { get; private set; }

    public static void Frame(float dt)
    {
        unscaledTime += dt;
        foreach (var a in Animation.all) if (a) a.Step(dt);
    }
}

public static class Mathf
{
    public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
    public static int RoundToInt(float v) => (int)System.Math.Round(v);
}

public static class Debug { public static void LogError(object message) => System.Console.Error.WriteLine(message); }
