/*
 * xUnit tests drive JQPadController through Host.Load and Host.Run, and motion comes from the stub
 * frame step. Each 0.1 s of wait moves a running clip by 0.1 divided by its two-second length,
 * which is 0.05. The tests cover the starting pose and hidden clips, toggling and reversal,
 * clearing, decoupling in flight, status refresh and the ground query.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// One class: the scene, time and decoupling event are the game's shared state.
public class JQPadControllerTests
{
    static float At(JQPadController pad, string clip) => pad.part.FindModelAnimators(clip)[0][clip].normalizedTime;

    [Fact]
    public void StartPosesSavedEndsAndHidesMissingClips()
    {
        var log = new StringWriter();
        Console.SetError(log);
        // Clip c is named but the model holds only a and b, so c must be reported and its switch
        // and action hidden. With targetMask 2, b starts at its end and a at its start.
        var pad = Host.Load("model=a,b", "scene=editor", "clipA=a", "clipB=b", "clipC=c", "targetMask=2");
        Assert.Contains("[JQVAB] Clip unavailable: c", log.ToString());
        Assert.Equal((0, 1), (At(pad, "a"), At(pad, "b")));
        Assert.True(pad.Events["SwitchB"].active && pad.Actions["ActionA"].active);
        Assert.False(pad.Events["SwitchC"].active || pad.Actions["ActionC"].active);
        Assert.Equal("内层平台 · 切换", pad.Actions["ActionB"].guiName);
        Assert.Equal("外层平台 0% / 内层平台 100%", pad.status);
        // In scene menu the pad starts as None, and clip a is expected at 0 even though targetMask
        // is 1.
        pad = Host.Load("model=a", "scene=menu", "clipA=a", "targetMask=1");
        Assert.Equal((0, "平台 A", "就绪"), (At(pad, "a"), pad.Events["SwitchA"].guiName, pad.status));
    }

    [Fact]
    public void TogglePlaysReversesMidTravelAndSnapsAtAnEnd()
    {
        var pad = Host.Load("model=a", "scene=editor", "clipA=a");
        Host.Run(pad, "SwitchA");
        // 0.8 s moves a from 0 to 0.4. The reversing action then clears the bit, and 0.4 s brings
        // a back to 0.2.
        Host.Run(pad, "wait 0.8");
        Assert.Equal((1, 0.4), (pad.targetMask, Math.Round(At(pad, "a"), 3)));
        Host.Run(pad, "ActionA");
        Host.Run(pad, "wait 0.4");
        Assert.Equal((0, 0.2), (pad.targetMask, Math.Round(At(pad, "a"), 3)));
        Host.Run(pad, "wait 1");
        // The second switch cancels the first before any frame runs, so a stays at its start.
        Host.Run(pad, "SwitchA");
        Host.Run(pad, "SwitchA");
        Host.Run(pad, "wait 1");
        Assert.Equal(0, At(pad, "a"));
    }

    [Fact]
    public void ClearOpensOnlyWhatClearOnStageNames()
    {
        // Two seconds is one full clip, so clips b and c, named by clearOnStage 6, reach 1 while a
        // stays at 0.
        var pad = Host.Load("model=a,b,c", "scene=editor", "clipA=a", "clipB=b", "clipC=c", "clearOnStage=6");
        Host.Run(pad, "ClearAction");
        Host.Run(pad, "wait 2");
        Assert.Equal((6, 0, 1, 1), (pad.targetMask, At(pad, "a"), At(pad, "b"), At(pad, "c")));
        // Clear used as an event sets the same mask at once, before any frame.
        pad = Host.Load("model=a,b", "scene=editor", "clipA=a", "clipB=b", "clearOnStage=2");
        Host.Run(pad, "Clear");
        Assert.Equal(2, pad.targetMask);
    }

    [Theory]
    [InlineData("flight", "stage\nSwitchA\ndecouple", true, 0)]
    [InlineData("flight", "decouple", true, 1)]
    [InlineData("flight", "decouple other", false, 0)]
    [InlineData("flight", "destroy\ndecouple", false, 0)]
    [InlineData("editor", "stage\ndecouple", false, 0)]
    public void InFlightStagingOrDecouplingClearsOnce(string scene, string commands, bool separated, int mask)
    {
        var pad = Host.Load("model=a", "scene=" + scene, "clipA=a");
        foreach (var c in commands.Split('\n')) Host.Run(pad, c);
        Assert.Equal((separated, mask), (pad.separated, pad.targetMask));
    }

    [Fact]
    public void StatusRoundsAndRefreshesEveryFifthOfASecond()
    {
        var pad = Host.Load("model=a", "scene=editor", "clipA=a");
        var a = pad.part.FindModelAnimators("a")[0]["a"];
        // 0.456 rounds to 46%. The text changes only once 0.25 s have passed since the first
        // Update, which is past the fifth-of-a-second refresh.
        a.normalizedTime = 0.456f;
        pad.Update();
        Assert.Equal("外层平台 46%", pad.status);
        a.normalizedTime = 0.5f;
        Host.Run(pad, "wait 0.1");
        Assert.Equal("外层平台 46%", pad.status);
        Time.Frame(0.15f);
        pad.Update();
        Assert.Equal("外层平台 50%", pad.status);
        // A pad with no clips has an empty status.
        Assert.Equal("", Host.Load("scene=editor").status);
    }

    [Fact]
    public void GroundQueryTakesTheDatumWhenThereIsAParent()
    {
        var pad = Host.Load("scene=editor");
        // A datum at height 1.5 gives both the lowest point and the parent's entry. With no datum,
        // a NaN height or no parent, the query keeps its starting values.
        Assert.Equal("lowestPoint 1.5, lowestOnParts 1.5", Host.Run(pad, "ground 1.5"));
        string untouched = "lowestPoint " + float.MaxValue + ", lowestOnParts ";
        Assert.Equal(untouched, Host.Run(pad, "ground"));
        Assert.Equal(untouched, Host.Run(pad, "ground NaN"));
        pad.part.parent = null;
        Assert.Equal(untouched, Host.Run(pad, "ground 1.5"));
    }
}
