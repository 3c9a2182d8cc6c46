/*
 * These xUnit tests play the game through Arena's command interpreter. Each test restarts Arena
 * with empty preferences, feeds it lines such as "type", "click", "connect", "cmd", "press" and
 * "wait" through Do, and then checks either the console text that "show" prints or components it
 * finds by object name. Host and AliceKillsBob are command sequences that many tests start from.
 * NetworkManager.singleton, GameManager.instance, NetworkMatch.rooms and the console are shared
 * static state, so test parallelization is turned off for the whole assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test drives the start's scenes with typed commands, as a player does, and reads the scene.
public class ArenaTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test runs this setup and gets its own
    /// preference file and a freshly started Arena.
    /// </summary>
    public ArenaTests()
    {
        // A new empty temp file stops names, IPs or room sizes saved by one test from reaching the
        // next. PreferencesAreReadBackByALaterRun depends on this path staying the same across its
        // second Arena.Start.
        PlayerPrefs.path = Path.GetTempFileName();
        Arena.Start();
    }

    /// <summary>
    /// Runs the lines in order and returns everything they printed, so one call can both act and
    /// capture a "show" dump. The finally block restores the console even when a command throws, so
    /// later tests do not write into a dead buffer.
    /// </summary>
    static string Do(params string[] lines)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { foreach (string line in lines) Arena.Run(line); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>
    /// Looks an object up by its name, so a player's ship is found by the user name typed at login,
    /// such as "Bob".
    /// </summary>
    static T Find<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
    /// <summary>
    /// Tests read login and connection state here, which assumes the scene's network manager is a
    /// CustomNetworkManager.
    /// </summary>
    static CustomNetworkManager Manager { get { return (CustomNetworkManager)NetworkManager.singleton; } }

    /// <summary>
    /// The colour is given as "r,g,b", so the default "1,0,0" makes Bob red. The final half-second
    /// wait gives the caller a running host before it acts.
    /// </summary>
    static void Host(string name = "Bob", string colour = "1,0,0")
    {
        Do("type UsernameInput " + name, "click EventForwarder.ReadPlayerColor " + colour, "click EventForwarder.LoginUser",
           "click EventForwarder.StartHostButton", "wait 0.5");
    }

    // Another machine's Alice joins and shoots Bob's ship, its net id 2, until it dies.
    static string AliceKillsBob()
    {
        // Each shot does 25 damage, so four shots take Bob's 100 health to zero. Alice connects
        // with colour 0,0,1 (blue), and the first second lets her join before her commands are
        // sent.
        return Do("connect Alice 0,0,1", "wait 1", "cmd Alice Ship.CmdPlayerShot 2 25", "cmd Alice Ship.CmdPlayerShot 2 25",
                  "cmd Alice Ship.CmdPlayerShot 2 25", "cmd Alice Ship.CmdPlayerShot 2 25");
    }

    [Fact]
    public void LoginRefusesBlankNamesAndKeepsNameAndColour()
    {
        // The typed name is only spaces, so login must be refused and the name prompt must still
        // show.
        Do("type UsernameInput   ", "click EventForwarder.LoginUser");
        Assert.False(Manager.loggedIn);
        Assert.Contains("Enter a name", Do("show"));

        // "0,1,0" must be read into Color(0, 1, 0), which is the green checked below.
        Do("type UsernameInput Bob", "click EventForwarder.ReadPlayerColor 0,1,0", "click EventForwarder.LoginUser");
        Assert.True(Manager.loggedIn);
        Assert.Equal("Bob", Manager.userName);
        Assert.Equal(new Color(0, 1, 0), Manager.userColor);
        Assert.DoesNotContain("Enter a name", Do("show"));

        // After logging out, DisplayLoginUser brings the name prompt back.
        Do("click EventForwarder.LogOut", "click EventForwarder.DisplayLoginUser");
        Assert.False(Manager.loggedIn);
        Assert.Contains("Enter a name", Do("show"));
    }

    [Fact]
    public void HostingLoadsMainWithOwnShipNamedAndColoured()
    {
        Do("type UsernameInput Bob", "click EventForwarder.ReadPlayerColor 1,0,0", "click EventForwarder.LoginUser", "click EventForwarder.StartHostButton");
        // Straight after the host button, before any time passes, the screen shows the connecting
        // state and Main has not loaded yet.
        Assert.Contains("Connecting...", Do("show"));
        string screen = Do("wait 1.5", "show");
        Assert.Equal(55454, Manager.networkPort);
        Assert.Contains("Scene: Main", screen);
        // #FF0000FF is the RGBA hex form of the red 1,0,0 chosen at login.
        Assert.Contains("ScoreRow(Clone): #FF0000FF", screen);
        Ship ship = Find<Ship>("Bob");
        Assert.True(ship.isLocalPlayer);
        Assert.Equal(new Color(1, 0, 0), ship._shipColorMotif);
        Assert.True(GameManager.instance.LANGame);
    }

    [Fact]
    public void JoiningChecksTheAddressAndShowsTheClientError()
    {
        // "1.2.3" has only three parts, so it is refused before any connection is tried.
        Assert.Contains("Invalid IP Address", Do("type IPInput 1.2.3", "click EventForwarder.JoinGameButton", "show"));

        // The error text is fetched before joining because the failure reason is written into it.
        Text reason = Find<EventForwarder>("UI").errorPanel.transform.Find("ErrorReason").GetComponent<Text>();
        string log = Do("type IPInput 127.0.0.1", "click EventForwarder.JoinGameButton");
        Assert.Equal("127.0.0.1", Manager.client.serverIp);
        Assert.Equal(55454, Manager.client.serverPort);
        log += Do("wait 0.05");
        Assert.StartsWith("Error joining Server", reason.text);
        // The failure must appear in the error panel, not as an "Error:" line in the log.
        Assert.DoesNotContain("Error:", log);
        Assert.Contains("Match disconnected", Do("wait 1.2", "show"));
    }

    [Fact]
    public void BatchmodeHostsWithoutInput()
    {
        // Runs the built game as its own process with -batchmode, so hosting has to start from the
        // command line alone.
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" -batchmode")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        using (Process game = Process.Start(start))
        {
            // Closing standard input gives the game no commands. The output is read to the end
            // before WaitForExit so a full output pipe cannot block the child process.
            game.StandardInput.Close();
            string output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            Assert.Contains("Called batchmode", output);
            Assert.Contains("Registered Player", output);
        }
    }

    [Fact]
    public void StoppingTheHostAndQuittingReturnToTheMenu()
    {
        Host();
        // Stopping the host returns to Menu. The user stays logged in, so the name prompt stays
        // hidden.
        Assert.Contains("Scene: Menu", Do("click CustomNetworkManager.StopHostButton", "wait 0.1", "show"));
        Assert.False(NetworkServer.active);
        Assert.DoesNotContain("Enter a name", Do("show"));

        // Arena.Main reads these two lines as its commands from standard input.
        Console.SetIn(new StringReader("click EventForwarder.StartHostButton\nwait 0.5\n"));
        Arena.Main();
        // Once its input runs out, the Main scene is still loaded but neither a server nor a
        // client is active.
        Assert.True(Application.loadedLevelName == "Main" && !NetworkServer.active && !NetworkClient.active);
    }

    [Fact]
    public void ShowsTheLocalAddress()
    {
        Do("click GetLocalIP.SetLocalIPText", "click GetLocalIP.SetLocalIPBox");
        string ip = Find<Text>("LocalIP").text;
        // A machine with no network reports "Not Connected!", so either that text or any parseable
        // IP address passes. The box must show the same value.
        Assert.True(ip == "Not Connected!" || System.Net.IPAddress.TryParse(ip, out _), ip);
        Assert.Equal(ip, Find<InputField>("LocalIPBox").text);
    }

    [Fact]
    public void PreferencesAreReadBackByALaterRun()
    {
        Do("click PlayerPreferences.StoreLastServerName My Room", "click PlayerPreferences.StoreLastLANIP 10.1.1.2");
        // Writing a tab-separated key and value straight into the file proves that the restart
        // parses the file, not values kept in memory.
        File.AppendAllText(PlayerPrefs.path, "RoomSize\t6\n");
        Arena.Start();
        Assert.Equal("My Room", PlayerPrefs.GetString("LastServerName"));
        Assert.Equal("10.1.1.2", PlayerPrefs.GetString("LastLANIP"));
        // The RoomSize of 6 read from the file must reach the slider.
        Assert.Contains("RoomSizeSlider: slider 6", Do("show"));
    }

    [Fact]
    public void OnlineRoomsAreCreatedListedJoinedAndRemoved()
    {
        // No room name has been set yet, so creating a room must add nothing.
        Do("click MatchMaking.CreateRoom", "wait 0.5");
        Assert.Empty(NetworkMatch.rooms);

        // "room Alpha 4" adds someone else's room with four places. The five-second wait lets the
        // list show it as 1/4.
        string screen = Do("room Alpha 4", "wait 5", "show");
        Assert.Contains("Text: Alpha (1/4)", screen);
        Assert.Contains("Joining... (10)", Do("click RoomListItem.JoinRoom", "show"));
        Do("wait 1.5");
        // Joining raises Alpha's size from 1 to 2.
        Assert.Equal(2, NetworkMatch.rooms[0].currentSize);

        Do("click MatchMaking.SetRoomName Arena", "click MatchMaking.CreateRoom", "wait 0.5");
        Assert.Equal("Main", Application.loadedLevelName);
        // A named room hosts an online game, so LANGame is false, and stopping the host must
        // remove the room.
        Assert.False(GameManager.instance.LANGame);
        Assert.Contains(NetworkMatch.rooms, r => r.name == "Arena");
        Do("click CustomNetworkManager.StopHostButton", "wait 0.5");
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.DoesNotContain(NetworkMatch.rooms, r => r.name == "Arena");
    }

    [Fact]
    public void TheNinthPlayerIsRefused()
    {
        Host();
        // The host is player one, so P1 to P6 bring the count to seven and there is still room.
        for (int i = 1; i < 7; i++) Do("connect P" + i + " 0,0,1");
        Assert.Equal("True", Do("click CustomNetworkManager.CheckPlayerCapacity").Trim());
        // P7 is the eighth player, which fills the game.
        Assert.DoesNotContain("refused", Do("connect P7 0,0,1"));
        Assert.Equal("False", Do("click CustomNetworkManager.CheckPlayerCapacity").Trim());
        // P8 would be the ninth, so it is refused and the count stays at 8.
        Assert.Contains("P8 was refused", Do("connect P8 0,0,1"));
        Assert.Equal(8, NetworkManager.singleton.numPlayers);
    }

    [Fact]
    public void AMatchCountsDownRunsEndsAndResets()
    {
        Host();
        // With two players, Submit starts a three-second countdown with controls locked.
        Do("connect Alice 0,0,1", "press Submit");
        Assert.Contains("Countdown: 3", Do("show"));
        Assert.True(Find<Ship>("Bob").lockControls);
        Assert.Contains("Countdown: 2", Do("wait 1", "show"));
        // After 13.5 seconds in total, the countdown is over and about ten seconds of the
        // five-minute match have run.
        string screen = Do("wait 12.5", "show");
        Assert.False(Find<Ship>("Bob").lockControls);
        Assert.Contains("Time: 4:50", screen);
        Assert.DoesNotContain("Countdown", screen);

        // 290 more seconds ends the match, which starts a 30-second break and locks every ship.
        screen = Do("wait 290", "show");
        Assert.Contains("Time: 0:00", screen);
        Assert.Contains("NextMatch: Next match in 30", screen);
        Assert.True(Find<Ship>("Alice").lockControls);
        Assert.Contains("Next match in 10", Do("wait 20", "show"));

        // 10.5 seconds after the "10" mark, the break is over and a fresh 5:00 match runs
        // unlocked.
        screen = Do("wait 10.5", "show");
        Assert.Contains("Time: 5:00", screen);
        Assert.DoesNotContain("Next match", screen);
        Assert.False(Find<Ship>("Alice").lockControls);

        // Every player leaves mid-match: the match still ends and resets, with no error.
        Do("press Submit", "wait 4");
        // Every ship is destroyed one second into a match. That leaves 299 seconds of play plus
        // the 30-second break, 329 in all, so waiting 330 must reach a new 5:00 match.
        foreach (Ship ship in GameManager.GetAllPlayers()) UnityEngine.Object.Destroy(ship.gameObject);
        string log = Do("wait 330", "show");
        Assert.DoesNotContain("Exception", log);
        Assert.Contains("Time: 5:00", log);
    }

    [Fact]
    public void ThePodiumOrdersByKillsMinusDeaths()
    {
        Host();
        // Alice is blue and Carol green. The 3.5-second wait gets past the countdown.
        Do("connect Alice 0,0,1", "connect Carol 0,1,0", "press Submit", "wait 3.5");
        // Alice's ship is moved to the origin, Bob fires four 25-damage shots to kill her, and 300
        // seconds end the match.
        Do("cmd Alice TransformationSync.CmdSendPositionToServer 0,0,0", "wait 1", "press Fire1", "press Fire1", "press Fire1", "press Fire1", "wait 300");
        string screen = Do("show");
        // Kills minus deaths gives Bob 1, Carol 0 and Alice -1, and that is the podium order.
        string[] places = { "Bob", "Carol", "Alice" };
        for (int i = 0; i < 3; i++) Assert.Equal(places[i], GameObject.Find("Place" + (i + 1)).transform.Find("Name").GetComponent<Text>().text);
        Assert.Contains("Score: K:1   D:0   S:1", screen);
        Assert.Contains("Score: K:0   D:1   S:-1", screen);
        // The first podium ship takes the winner's colour, Bob's red.
        Assert.Equal(new Color(1, 0, 0), GameObject.Find("PodiumShip1").GetComponentInChildren<Renderer>().material.color);
    }

    [Fact]
    public void ThePodiumLeavesEmptyPlacesBlank()
    {
        Host();
        // There are only two players. 305 seconds covers the three-second countdown and the
        // 300-second match.
        Do("connect Alice 0,0,1", "press Submit", "wait 305");
        // uint.MaxValue marks a podium place that no one holds, and that place gets no name, no
        // image and no ship.
        Assert.Equal(uint.MaxValue, GameManager.instance.place3_id);
        Assert.NotEqual(uint.MaxValue, GameManager.instance.place2_id);
        Assert.Equal("", GameObject.Find("Place3").transform.Find("Name").GetComponent<Text>().text);
        Assert.False(GameObject.Find("Place3").transform.Find("ShipRender").GetComponent<RawImage>().enabled);
        Assert.Null(GameObject.Find("PodiumShip3"));
        Assert.NotNull(GameObject.Find("PodiumShip2"));
    }

    [Fact]
    public void TheScoreboardSortsByKillsMinusDeaths()
    {
        Host();
        AliceKillsBob();
        string screen = Do("wait 1.1", "show");
        int bob = screen.IndexOf("Name: Bob"), alice = screen.IndexOf("Name: Alice");
        // Alice is listed first: 1 kill and 0 deaths score 1, while Bob's single death scores -1.
        Assert.True(alice >= 0 && alice < bob, screen);
        Assert.Contains("Position: 1\n      Name: Alice\n      Kills: 1\n      Deaths: 0\n      Score: 1", screen);
        Assert.Contains("Position: 2\n      Name: Bob\n      Kills: 0\n      Deaths: 1\n      Score: -1", screen);
    }

    [Fact]
    public void TheKillFeedShowsKillerAndVictimForThreeSeconds()
    {
        Host();
        // The feed entry uses rich-text colour tags with the killer's blue before the skull and
        // the victim's red after it.
        Assert.Contains("<color=#0000FFFF>Alice</color> <b>☠</b> <color=#FF0000FF>Bob</color>", AliceKillsBob() + Do("show"));
        // After 3.1 seconds the entry has been removed.
        Assert.DoesNotContain("☠", Do("wait 3.1", "show"));
    }

    [Fact]
    public void OwnShipFliesAndOthersFollowTheirSync()
    {
        Host();
        Ship bob = Find<Ship>("Bob");
        AudioSource engine = bob.GetComponent<ShipAudioController>().mainAudio;
        // Holding forward for one second must move Bob's ship, speed it up and raise the engine's
        // pitch and volume.
        Do("axis Vertical 1", "wait 1");
        Assert.True(bob.transform.position.z > 5 && bob._currentVelocity > 0.4f);
        Assert.True(engine.pitch > 1f && engine.volume > 0.4f);
        // The values sent to other machines may lag slightly behind: speed by up to 0.05 and
        // position by up to 3.5 units.
        Assert.InRange(bob.GetComponent<TransformationSync>()._syncSpeed, bob._currentVelocity - 0.05f, bob._currentVelocity);
        Assert.InRange(bob.GetComponent<TransformationSync>()._syncPosition.z, bob.transform.position.z - 3.5f, bob.transform.position.z);

        // Alice's reported position of 10,0,0 must move her ship there. Only the local player's
        // camera stays active.
        Do("connect Alice 0,0,1", "cmd Alice TransformationSync.CmdSendPositionToServer 10,0,0", "wait 1");
        GameObject alice = GameObject.Find("Alice");
        Assert.Equal(new Color(0, 0, 1), alice.GetComponent<NetworkIdentity>().playerColor);
        Assert.True(Vector3.Distance(alice.transform.position, new Vector3(10, 0, 0)) < 0.1f);
        Assert.False(alice.transform.Find("Camera").gameObject.activeSelf);
        Assert.True(bob.transform.Find("Camera").gameObject.activeSelf);
        Assert.Equal(new[] { "Latency: 0" }, GUI.labels);
    }

    [Fact]
    public void ShootingDamagesKillsLeavesAWreckAndRespawns()
    {
        Host();
        ShipAudioController sound = Find<ShipAudioController>("Bob");
        // Alice's ship is placed 50 units ahead of Bob at speed 0.5 so that Bob's shot hits her.
        Do("connect Alice 0,0,1", "cmd Alice TransformationSync.CmdSendPositionToServer 0,0,50",
           "cmd Alice TransformationSync.CmdSendSpeedToServer 0.5", "wait 1", "press Fire1");
        Assert.Equal("HitConfirm", sound.sfxAudio.lastOneShot.name);
        // One 25-damage hit leaves 75 of 100 health.
        Assert.Equal(75, Find<Health>("Alice").currentHealth);

        // Three more hits take 75 to 0. Alice dies, Bob gets the kill, and she respawns with full
        // health at a Respawn point.
        Do("press Fire1", "press Fire1", "press Fire1");
        Ship alice = Find<Ship>("Alice");
        Assert.Equal(1, alice.deaths);
        Assert.Equal(1, Find<Ship>("Bob").kills);
        Assert.Equal(100, alice._health.currentHealth);
        Assert.Contains(GameObject.FindGameObjectsWithTag("Respawn"), s => s.transform.position.Equals(alice.transform.position));

        // The wreck is thrown outward and painted in Alice's blue. It gives off sparks after one
        // second and explodes and is removed about ten seconds later.
        GameObject wreck = GameObject.Find("Wreck(Clone)");
        Assert.True(wreck.GetComponent<Rigidbody>().velocity.magnitude > 1f);
        Assert.Equal(new Color(0, 0, 1), wreck.GetComponent<Renderer>().material.color);
        Do("wait 1");
        Assert.NotNull(GameObject.Find("Sparks(Clone)"));
        Do("wait 10");
        Assert.Null(GameObject.Find("Wreck(Clone)"));
        Assert.NotNull(GameObject.Find("Explosion(Clone)"));

        Do("cmd Alice ShipAudioController.CmdRequestAudioObjectSpawn 0,0,0 1 3 0");
        Assert.NotNull(GameObject.Find("AudioObject(Clone)"));
    }

    [Fact]
    public void MusicFollowsTheMatch()
    {
        Host();
        MusicController music = Find<MusicController>("Music");
        // Single throws unless exactly one of the three themes is playing, so each check also
        // proves the other two are silent.
        Func<AudioSource> playing = () => new[] { music.warmupTheme, music.mainTheme, music.endTheme }.Single(t => t.isPlaying);
        Assert.Same(music.warmupTheme, playing());
        Do("press Submit", "wait 0.5");
        // Half a second into the countdown, the warmup theme is fading but still playing.
        Assert.True(music.warmupTheme.volume < 1f && music.warmupTheme.isPlaying);
        Do("wait 3");
        Assert.Same(music.mainTheme, playing());
        Do("wait 300");
        Assert.Same(music.endTheme, playing());
        Do("wait 30");
        Assert.Same(music.warmupTheme, playing());
    }

    [Fact]
    public void DrawsTheCameraViewVolume()
    {
        Host();
        string screen = Do("show");
        Assert.Contains("Gizmo frustum: center (0.0, 0.0, 0.0) fov 60 range 0.3..1000", screen);
        Assert.Contains("100.00000\n0.00000\t0.00000\t1.00000\t-150.00000", screen);
        Camera.main.orthographic = true;
        // Orthographic mode draws a box instead. Its depth of 999.7 is 1000 minus 0.3, so its
        // centre sits at 0.3 plus half of that, about 500.1. A height of 10 with a width of 17.8
        // gives an aspect of about 1.78.
        Assert.Contains("Gizmo wire cube: center (0.0, 0.0, 500.1) size (17.8, 10.0, 999.7)", Do("show"));
    }
}
