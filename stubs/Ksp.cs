// Stand-in for Kerbal Space Program's API, not its code: the members JQPadController calls, and the host's hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum StartState { None, Editor, Flying }
public class KSPField : Attribute { public bool isPersistant, guiActive, guiActiveEditor; public string guiName; }
public class KSPEvent : Attribute { public bool guiActive, guiActiveEditor; public string guiName; }
public class KSPAction : Attribute { public string guiName; public KSPAction(string guiName) => this.guiName = guiName; }
public class KSPActionParam { }

public class BaseEvent
{
    public bool active = true;
    public string guiName;
    public Action Invoke;
}

public class PartModule : MonoBehaviour
{
    public Part part;
    public readonly Dictionary<string, BaseEvent> Events = new(), Actions = new();

    public PartModule()
    {
        foreach (var m in GetType().GetMethods())
        {
            if (m.GetCustomAttribute<KSPEvent>() is { } e) Events[m.Name] = new BaseEvent { guiName = e.guiName, Invoke = () => m.Invoke(this, null) };
            if (m.GetCustomAttribute<KSPAction>() is { } a) Actions[m.Name] = new BaseEvent { guiName = a.guiName, Invoke = () => m.Invoke(this, new object[] { new KSPActionParam() }) };
        }
    }

    public virtual void OnStart(StartState state) { }
    public virtual void OnActive() { }
}

public class Part : MonoBehaviour
{
    public Part parent;
    public readonly List<UnityEngine.Object> model = new();
    public Transform FindModelTransform(string name) => model.OfType<Transform>().FirstOrDefault(t => t.name == name);
    public Animation[] FindModelAnimators(string clip) => model.OfType<Animation>().Where(a => a[clip] != null).ToArray();
}

public class PartHeightQuery
{
    public float lowestPoint = float.MaxValue;
    public Dictionary<Part, float> lowestOnParts = new();
}

/// <summary>
/// These are plain settable flags here. In the game they are read-only and follow the loaded scene.
/// </summary>
public static class HighLogic { public static bool LoadedSceneIsEditor, LoadedSceneIsFlight; }

public class EventData<T>
{
    private readonly List<Action<T>> subscribers = new();
    public void Add(Action<T> f) => subscribers.Add(f);
    public void Remove(Action<T> f) => subscribers.Remove(f);
    public void Fire(T x) { foreach (var f in subscribers.ToArray()) f(x); }
}

public static class GameEvents { public static readonly EventData<Part> onPartDeCouple = new(); }
