// The start: plays the game's part for JQPadController, from arguments and typed commands (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Builds a pad on a named part that has a parent, then reads each argument as name=value.
    /// scene picks the start state, and model adds one two-second Animation per comma-separated
    /// clip. Any public KSPField of the controller is set by converting the text to the field's
    /// type, so targetMask=2 stores the integer 2. An argument without '=' gets an empty value.
    /// </summary>
    public static JQPadController Load(params string[] args)
    {
        var pad = new JQPadController { part = new Part { name = "JQPad", parent = new Part() } };
        string scene = "";
        foreach (string arg in args)
        {
            string[] kv = arg.Split('=', 2);
            string value = kv.Length > 1 ? kv[1] : "";
            var field = typeof(JQPadController).GetField(kv[0]);
            if (kv[0] == "scene") scene = value;
            else if (kv[0] == "model")
                foreach (string clip in value.Split(',')) { var a = new Animation(); a.AddClip(clip, 2); pad.part.model.Add(a); }
            else if (field != null && field.IsDefined(typeof(KSPField), false)) field.SetValue(pad, Convert.ChangeType(value, field.FieldType));
            else Console.WriteLine("unknown: " + arg);
        }
        // The scene flags are set before OnStart, so they already hold the chosen scene when it
        // runs. Any scene other than editor or flight leaves both false and starts as None.
        HighLogic.LoadedSceneIsEditor = scene == "editor";
        HighLogic.LoadedSceneIsFlight = scene == "flight";
        pad.OnStart(scene == "editor" ? StartState.Editor : scene == "flight" ? StartState.Flying : StartState.None);
        return pad;
    }

    /// <summary>
    /// A built-in word drives the host. Any other word is looked up by method name, first among the
    /// pad's events and then its actions, and is invoked only while that item is active. Returns
    /// text to print, or null.
    /// </summary>
    public static string Run(JQPadController pad, string command)
    {
        string[] w = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = w.Length > 1 ? w[1] : null;
        switch (w[0])
        {
            case "stage": pad.OnActive(); return null;
            // decouple other fires the event with a new, unrelated part instead of the pad's own
            // part.
            case "decouple": GameEvents.onPartDeCouple.Fire(arg == "other" ? new Part() : pad.part); return null;
            case "destroy": UnityEngine.Object.Destroy(pad); return null;
            case "wait":
                // Each step is a tenth of a second, so 0.8 gives 8 frames. Each frame advances
                // time and the animations before calling the pad's Update.
                for (int n = (int)Math.Round(double.Parse(arg) * 10); n > 0; n--) { Time.Frame(0.1f); pad.Update(); }
                return null;
            case "ground":
                // Any earlier datum is removed first, so a bare ground leaves the model with no
                // datum.
                pad.part.model.RemoveAll(o => o.name == "JQGroundDatum");
                if (arg != null) pad.part.model.Add(new Transform { name = "JQGroundDatum", position = new Vector3 { y = float.Parse(arg) } });
                var q = new PartHeightQuery();
                pad.OnPutToGround(q);
                return "lowestPoint " + q.lowestPoint + ", lowestOnParts " + string.Join(",", q.lowestOnParts.Values);
        }
        var item = pad.Events.GetValueOrDefault(w[0]) ?? pad.Actions.GetValueOrDefault(w[0]);
        if (item == null || !item.active) return w[0] + ": not active or unknown";
        item.Invoke();
        return null;
    }

    public static void Main(string[] args)
    {
        var pad = Load(args);
        foreach (var e in pad.Events.Concat(pad.Actions)) Console.WriteLine($"{e.Key}: {(e.Value.active ? "shown" : "hidden")}, {e.Value.guiName}");
        // The loop starts with an empty line, so the status prints once before any input. It ends
        // when ReadLine returns null at end of input.
        for (string line = ""; line != null; line = Console.ReadLine())
        {
            if (line.Trim() != "" && Run(pad, line) is { } said) Console.WriteLine(said);
            Console.WriteLine($"status: {pad.status} | targetMask: {pad.targetMask} | separated: {pad.separated}");
        }
    }
}
