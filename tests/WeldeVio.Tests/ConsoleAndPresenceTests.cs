/*
 * Exercises the workshop's output console and its Discord rich-presence client through the
 * headless UI. The first test checks timestamped entries, level filters, clearing and a cap of 500
 * entries. The second runs a DiscordIpcServer that records every frame it receives. It uses
 * WaitFor to poll until the client's background work shows up in those frames or in the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ConsoleAndPresenceTests : WorkshopTest
{
    [Fact]
    public void TheOutputConsoleShowsTimedLinesFiltersByLevelClearsAndKeepsAtMost500()
    {
        OpenNewSet();
        Headless.Key("BackQuote");
        // Matches a one-decimal timestamp, e.g. "[12.3]", followed by the source in brackets.
        Assert.Matches(new Regex(@"\[\d+\.\d\] \[WeldeVioLoginGate\] Selected set 'Castle'"), Screen);
        Debug.LogWarning("careful");
        Debug.LogError("broken");
        Headless.Click("Warn+");
        Assert.DoesNotContain("Selected set", Screen);
        Shows("careful");
        Headless.Click("Errors");
        Assert.DoesNotContain("careful", Screen);
        Shows("broken");
        Headless.Click("Clear");
        Shows("0 entries");
        // 600 lines logged after a clear must leave exactly 500 entries once a frame has run.
        for (int i = 0; i < 600; i++) Debug.Log("line " + i);
        Headless.Frame();
        Shows("500 entries");
        Headless.Click("X");
        Assert.False(OutputConsole.instance.IsVisible);
    }

    /// <summary>
    /// Polls done with a frame and a 5 ms sleep on each pass, for up to 10 seconds. A timeout does
    /// not fail here; the assertion that follows reports it. A last frame after the loop lets the
    /// UI catch up.
    /// </summary>
    static void WaitFor(Func<bool> done)
    {
        DateTime until = DateTime.UtcNow.AddSeconds(10);
        while (!done() && DateTime.UtcNow < until)
        {
            Headless.Frame();
            System.Threading.Thread.Sleep(5);
        }
        Headless.Frame();
    }

    [Fact]
    public void DiscordPresenceConnectsAtStartRetriesEvery30SecondsAndSendsActivities()
    {
        using DiscordIpcServer discord = new DiscordIpcServer(log: TextWriter.Null);
        discord.Start();
        // With DiscordRP still off, waiting past the 30-second retry period must send nothing.
        Headless.Wait(31);
        Assert.Empty(discord.Frames);

        SettingsManager.Settings.DiscordRP = true;
        Headless.Wait(31);
        WaitFor(() => Log.ToString().Contains("[DiscordRPC] Connected to Discord"));
        Assert.Contains("\"client_id\"", discord.Frames[0]);

        OpenNewSet();
        WaitFor(() => discord.Frames.Count == 2);
        Assert.Matches("\"cmd\":\"SET_ACTIVITY\".*\"details\":\"Editing Castle\",\"timestamps\":\\{\"start\":\\d+\\},\"assets\":\\{\"large_image\":\"icon\"", discord.Frames[1]);
        Headless.Click("Change Set");
        WaitFor(() => discord.Frames.Count == 3);
        Assert.DoesNotContain("details", discord.Frames[2]);

        // Start restarts the editor, which connects again and sends a fresh handshake as frame 3.
        Start();
        WaitFor(() => discord.Frames.Count >= 4);
        Assert.Contains("\"client_id\"", discord.Frames[3]);
        Headless.Wait(1);
        Assert.Equal(4, discord.Frames.Count); // one connect at start, not a second one from the first Update
    }
}
