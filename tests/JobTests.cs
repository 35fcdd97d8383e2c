/*
 * Runs Program.Main, or a hand-built scene, with different options and checks the console lines it
 * prints against their simulated times. Capture swaps Console.Out for the length of a run and
 * turns each line into its bracketed clock time and its text, which Run, TimeOf and Heights then
 * search. Every test ends in Engine.Quit, called directly or through Main, which destroys the live
 * objects and sets the clock back to zero before the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// One class, so that the tests, which share the engine and the console, run one after another.
public class JobTests
{
    private static List<(double time, string text)> Capture(Action run)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The finally puts the console back even when the run throws, so later tests can still
        // print.
        try { run(); }
        finally { Console.SetOut(console); }
        // A line such as "[  12.34] text" gives (12.34, "text"); TrimEnd drops a trailing carriage
        // return left by the split on '\n'.
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => (double.Parse(line[1..line.IndexOf(']')]), line[(line.IndexOf(']') + 2)..].TrimEnd())).ToList();
    }

    private static List<(double time, string text)> Run(params string[] args) => Capture(() => Program.Main(args));

    /// <summary>
    /// First throws when no line matches, so a missing message fails the test.
    /// </summary>
    private static double TimeOf(List<(double time, string text)> log, string text) => log.First(l => l.text.Contains(text)).time;

    /// <summary>
    /// Index 15 is just past the 15 characters of "BilgeWater y = ".
    /// </summary>
    private static List<(double time, float y)> Heights(List<(double time, string text)> log) =>
        log.Where(l => l.text.StartsWith("BilgeWater y = ")).Select(l => (l.time, float.Parse(l.text[15..]))).ToList();

    [Fact]
    public void PluginLoadPatchesRoundAndPlayerOnce()
    {
        // Two rounds and two players are added so that the Single asserts show the spawn and the
        // instantiation happen once, not once per component.
        var log = Capture(() =>
        {
            new GameObject("BepInEx_Manager").AddComponent<BilgeTideSystem.BilgeTideSystem>();
            NetworkManager.Singleton = new NetworkManager { IsHost = true, IsServer = true };
            new GameObject("Round").AddComponent<StartOfRound>();
            new GameObject("Round again").AddComponent<StartOfRound>();
            new GameObject("Player 1").AddComponent<GameNetcodeStuff.PlayerControllerB>();
            new GameObject("Player 2").AddComponent<GameNetcodeStuff.PlayerControllerB>();
        });

        Assert.Contains(log, l => l.text.EndsWith("RallaRix.BilgeTideSystem v1.0.0 has loaded!"));
        Assert.Single(log, l => l.text == "[BilgeTidePatch] Spawned BilgeTideSystem as Host.");
        Assert.Single(log, l => l.text == "[BilgeTide] OnNetworkSpawn.");
        GameObject tideSystem = GameObject.Find("BilgeTideSystem");
        Assert.NotNull(tideSystem.GetComponent<NetworkObject>());
        Assert.NotNull(tideSystem.GetComponent<BilgeTide>());
        Assert.Single(log, l => l.text == "[BilgeTide] System instantiated from PlayerControllerB.Awake");
        Assert.NotNull(GameObject.Find("BilgeTideWarningSystem").GetComponent<BilgeTideHUDWarning>());
        Engine.Quit();
    }

    [Fact]
    public void HostRollsWarnsShiftsAndRollsAgainThenShutsDown()
    {
        var log = Run("--seconds", "600");
        var sync = log.First(l => l.text.Contains("Sync received"));
        bool high = sync.text.Contains("HighTide: True");
        double wait = double.Parse(sync.text[(sync.text.LastIndexOf(' ') + 1)..]);
        // A "HighTide: True" sync means the water goes from -30.3 to -59.4; otherwise it goes the
        // other way.
        float from = high ? -30.3f : -59.4f, to = high ? -59.4f : -30.3f;

        var shiftWarnings = log.Where(l => l.text.Contains("significant environmental shift")).ToList();
        Assert.Contains(high ? "A LOW TIDE is about to take place" : "A HIGH TIDE is coming", shiftWarnings[0].text);
        double shift = TimeOf(log, "Shifting tide...");
        Assert.Equal(16, shift - shiftWarnings[0].time, 0.05);
        // Frames are 0.02 s, hence the 0.05 tolerance; for example, a wait of 37.2 puts the shift
        // 38 s after the sync.
        Assert.Equal(Math.Ceiling(wait), shift - sync.time, 0.05);
        Assert.Single(shiftWarnings, l => l.time < shift);

        var heights = Heights(log);
        Assert.Equal(from, heights.First(h => h.time > sync.time).y);
        var moving = heights.First(h => h.time > shift);
        // Heights are printed every 15 s, and the move is linear over 45 s: 15 s into a rise from
        // -59.4 to -30.3 gives -59.4 + 29.1 × 15 / 45 = -49.7.
        Assert.Equal(from + (to - from) * (moving.time - shift) / 45, moving.y, 0.1);
        Assert.Equal(to, heights.First(h => h.time > shift + 45).y);
        var next = log.First(l => l.time > shift && l.text.Contains("Sync received"));
        Assert.Equal(shift + 45, next.time, 0.1);
        Assert.Contains($"HighTide: {!high}", next.text);

        Assert.Equal(new[] { "[BilgeTide] OnNetworkDespawn.", "[BilgeTide] Tides have been disabled.", "[BilgeTide] OnDisable called. Cleaned up." },
            log.TakeLast(3).Select(l => l.text));
    }

    [Fact]
    public void MissingWaterIsRetriedAndFoundLater()
    {
        var log = Run("--water-at", "30", "--seconds", "60");
        // The water is only created at 30 s, so the first search at 10 s fails and a later retry
        // finds it.
        Assert.Equal(10, TimeOf(log, "'BilgeWater' not found. Retrying..."), 0.1);
        Assert.InRange(TimeOf(log, "Bilge detected. Starting tide system..."), 30, 32);
    }

    [Fact]
    public void LeavingStopsTidesAndWarningsAndOtherPlanetsAreLeftAlone()
    {
        var log = Run("--leave-at", "180", "--seconds", "900");
        Assert.InRange(TimeOf(log, "Left Bilge or BilgeWater missing. Resetting..."), 180, 182);
        Assert.InRange(TimeOf(log, "[BilgeTide] Left Bilge. Resetting."), 180, 183);
        Assert.Single(Heights(log).Where(h => h.time > 182).Select(h => h.y).Distinct());
        // The LOW warning that a full run shows at 205 s never comes once the ship has left at 180
        // s.
        Assert.DoesNotContain(log, l => l.text.Contains("LOW tide warning shown."));

        log = Run("--planet", "Elsewhere", "--seconds", "420");
        Assert.DoesNotContain(log, l => l.text.Contains("Bilge detected") || l.text.Contains("not found") || l.text.StartsWith("HUD"));
        Assert.All(Heights(log), h => Assert.Equal(-59.4f, h.y));
    }

    [Fact]
    public void ClientShiftsAfterTheHostsWait()
    {
        // The host's message reaches the client at 5 s with a 60 s wait, so the shift falls at 65
        // s.
        var log = Run("--client", "LOW", "60", "--seconds", "130");
        Assert.DoesNotContain(log, l => l.text.Contains("Spawned BilgeTideSystem"));
        Assert.Equal(65, TimeOf(log, "Shifting tide..."), 0.05);
        Assert.Equal(-30.3f, Heights(log).Last().y);
    }

    [Fact]
    public void DayClockWarnsOnceInEachWindowAndResetsAt1260()
    {
        var log = Run("--seconds", "900");
        // The day clock starts at 380 and gains 1 each simulated second, so 880 s is day time
        // 1260.
        Assert.Equal(new[] { 10.0, 430.0 }, log.Where(l => l.text.Contains("HIGH tide warning shown.")).Select(l => Math.Round(l.time)));
        Assert.Equal(205, Math.Round(TimeOf(log, "LOW tide warning shown.")));
        Assert.Equal(880, Math.Round(TimeOf(log, "Reset daily warnings.")));
    }
}
