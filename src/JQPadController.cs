/*
 * Drives up to three animated tower platforms, each tied to a clip name from the part config.
 * OnStart finds each clip and poses it at the end stored in the persisted targetMask. It also
 * enables only the buttons and actions whose clip exists. Buttons and actions go through Flip and
 * Move, which update targetMask and play toward that end. In flight, staging or decoupling runs
 * Clear once. Report builds the status text, and Update refreshes it.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class JQPadController : PartModule
{
    /// <summary>
    /// Bit i set means platform i is meant to be open (clip time 1); saving it lets a reload
    /// restore the pose.
    /// </summary>
    [KSPField(isPersistant = true)] public int targetMask;
    /// <summary>
    /// Persisted latch so the staging swing-clear runs once, even if both staging and decoupling
    /// fire, and not again after a reload.
    /// </summary>
    [KSPField(isPersistant = true)] public bool separated;
    private bool watching;
    private float nextStatus;
    private bool LocalFlight { get { return HighLogic.LoadedSceneIsFlight && part != null; } }

    public void OnPutToGround(PartHeightQuery q)
    {
        // Answers height queries only when the part has a parent; a missing datum or non-finite
        // height leaves the query untouched.
        if (!part || q == null || !part.parent) return;
        Transform datum = part.FindModelTransform("JQGroundDatum");
        if (!datum) return;
        float y = datum.position.y;
        if (float.IsNaN(y) || float.IsInfinity(y)) return;
        q.lowestPoint = y;
        if (q.lowestOnParts != null) q.lowestOnParts[part] = y;
    }

    public override void OnStart(StartState state)
    {
        base.OnStart(state);
        if (!HighLogic.LoadedSceneIsEditor && !HighLogic.LoadedSceneIsFlight) return;
        string[] clips = { clipA, clipB, clipC };
        string[] labels = { labelA, labelB, labelC };
        string[] switches = { "SwitchA", "SwitchB", "SwitchC" };
        string[] actions = { "ActionA", "ActionB", "ActionC" };
        for (int i = 0; i < 3; i++)
        {
            this.labels[i] = labels[i];
            if (!string.IsNullOrEmpty(clips[i]))
            {
                foreach (Animation a in part.FindModelAnimators(clips[i]))
                    if (a && a[clips[i]] != null) { sources[i] = a; states[i] = a[clips[i]]; break; }
                if (states[i] == null) Debug.LogError("[JQVAB] Clip unavailable: " + clips[i] + " on " + part.name);
            }
            bool has = states[i] != null;
            Events[switches[i]].active = has;
            Events[switches[i]].guiName = labels[i] + " · 切换";
            Actions[actions[i]].active = has;
            Actions[actions[i]].guiName = labels[i] + " · 切换";
            if (!has) continue;
            AnimationState s = states[i];
            sources[i].cullingType = AnimationCullingType.AlwaysAnimate;
            s.wrapMode = WrapMode.ClampForever;
            // Speed 0 plus Sample snaps straight to the saved end with no playback, e.g.
            // targetMask 2 poses platform B fully open.
            s.speed = 0; s.normalizedTime = (targetMask & (1 << i)) == 0 ? 0 : 1;
            s.weight = 1; s.enabled = true; sources[i].Sample();
        }
        // watching records the subscription so that OnDestroy removes only what was added.
        if (LocalFlight) { GameEvents.onPartDeCouple.Add(OnSeparated); watching = true; }
        Report();
    }

    private void OnDestroy() { if (watching) GameEvents.onPartDeCouple.Remove(OnSeparated); watching = false; }
    private void OnSeparated(Part p) { if (p == part && LocalFlight) Stage(); }
    public override void OnActive() { base.OnActive(); if (LocalFlight) Stage(); }

    private void Stage()
    {
        if (separated) return;
        separated = true;
        Clear();
    }

    private void Move(int i, bool open)
    {
        AnimationState state = states[i];
        if (state == null || !sources[i]) return;
        int bit = 1 << i;
        // The bit changes before the pose check, so Flip reads the last requested direction rather
        // than the pose; a second press mid-travel reverses it.
        if (open) targetMask |= bit;
        else targetMask &= ~bit;
        float n = Mathf.Clamp01(state.normalizedTime);
        if ((open && n >= 0.999999f) || (!open && n <= 0.000001f))
        {
            state.speed = 0; state.normalizedTime = open ? 1 : 0;
            state.enabled = true; state.weight = 1; sources[i].Sample(); Report(); return;
        }
        sources[i].Play(state.name, PlayMode.StopSameLayer);
        state.wrapMode = WrapMode.ClampForever;
        // Restarting from the clamped current time continues a reversal in place, e.g. closing at
        // 0.4 runs backward from 0.4.
        state.normalizedTime = n; state.speed = open ? 1 : -1;
        state.enabled = true; state.weight = 1; Report();
    }

    private void Flip(int i) { Move(i, (targetMask & (1 << i)) == 0); }
    private void Report()
    {
        List<string> parts = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            AnimationState s = states[i];
            if (s == null || !sources[i]) continue;
            // Example: a time of 0.456 shows as 46%. Platforms without a clip are left out, so
            // with none the status is empty.
            float n = Mathf.Clamp01(s.normalizedTime);
            parts.Add(labels[i] + " " + Mathf.RoundToInt(n * 100) + "%");
        }
        status = string.Join(" / ", parts.ToArray());
    }

    public void Update()
    {
        if (Time.unscaledTime < nextStatus) return;
        // Unscaled time keeps the 0.2 second refresh independent of time scale.
        nextStatus = Time.unscaledTime + 0.2f;
        Report();
    }

    [KSPEvent(guiActive = true, guiActiveEditor = true, guiName = "平台 A")]
    public void SwitchA() { Flip(0); }
    [KSPEvent(guiActive = true, guiActiveEditor = true, guiName = "平台 B")]
    public void SwitchB() { Flip(1); }
    [KSPEvent(guiActive = true, guiActiveEditor = true, guiName = "平台 C")]
    public void SwitchC() { Flip(2); }
    [KSPEvent(guiActive = true, guiActiveEditor = true, guiName = "全部避让")]
    public void Clear() { for (int i = 0; i < 3; i++) if ((clearOnStage & (1 << i)) != 0) Move(i, true); }

    [KSPAction("平台 A")] public void ActionA(KSPActionParam param) { SwitchA(); }
    [KSPAction("平台 B")] public void ActionB(KSPActionParam param) { SwitchB(); }
    [KSPAction("平台 C")] public void ActionC(KSPActionParam param) { SwitchC(); }
    [KSPAction("全部避让")] public void ClearAction(KSPActionParam param) { Clear(); }

    [KSPField] public string clipA = "";
    [KSPField] public string clipB = "";
    [KSPField] public string clipC = "";
    [KSPField] public string labelA = "外层平台";
    [KSPField] public string labelB = "内层平台";
    [KSPField] public string labelC = "移动勤务塔";
    [KSPField] public int clearOnStage = 3;
    [KSPField(guiActive = true, guiActiveEditor = true, guiName = "塔架")]
    public string status = "就绪";

    private readonly Animation[] sources = new Animation[3];
    private readonly AnimationState[] states = new AnimationState[3];
    private readonly string[] labels = new string[3];
}
