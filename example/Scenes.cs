/*
 * Builds the game's objects in code, in the order the engine needs them. BuildMenu creates the
 * NetworkManager, the prefab templates and the menu UI on the first load only, then the menu UI
 * each time; BuildMain builds the match UI, the scoreboard, the kill feed, the music, the game
 * manager, the camera and the spawn points. BuildMain wires templates kept in static fields by
 * BuildPrefabs, so Menu must have been built once before Main. Make, Label, Set and Clip are small
 * builders. Set writes private serialized fields by reflection.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// The engine's part that Unity's scene files hold: the prefabs, the objects kept across loads,
/// and the Menu and Main scenes, built as Unity would load them.
public static class Scenes
{
    /// <summary>
    /// Prefab templates kept from BuildPrefabs and wired into later scenes. They survive scene
    /// loads because their root is persistent.
    /// </summary>
    static GameObject _ship, _scoreRow, _killFeedRow, _roomRow;

    static GameObject Make(string name, Transform parent = null, string tag = "Untagged", bool active = true)
    {
        var go = new GameObject(name) { tag = tag };
        // With worldPositionStays false the new object keeps a zero local position under its
        // parent.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        Text t = Make(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static void Set(object target, string field, object value)
    {
        // This reaches private serialized fields, such as _feedText, that have no public setter. A
        // wrong field name makes GetField return null, and the call then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    static void BuildPrefabs()
    {
        // The root is inactive, so the templates under it never wake, run Update or turn up in
        // Find or tag searches.
        GameObject prefabs = Make("Prefabs", null, "Untagged", false);
        // Scene loads destroy only non-persistent roots, so every template under Prefabs stays in
        // place.
        Object.DontDestroyOnLoad(prefabs);
        Transform p = prefabs.transform;

        GameObject audioObject = Make("AudioObject", p);
        audioObject.AddComponent<AudioSource>();
        GameObject sparks = Make("Sparks", p);
        sparks.AddComponent<Rigidbody>();
        GameObject explosion = Make("Explosion", p);

        GameObject wreck = Make("Wreck", p);
        DeathModel death = wreck.AddComponent<DeathModel>();
        wreck.AddComponent<Rigidbody>();
        wreck.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { Vector3.zero } };
        wreck.AddComponent<Renderer>();
        // The trail is a child of the wreck, so when a wreck is cloned, its DeathModel's trail
        // reference points to the clone's own trail; sparks and explosion remain the shared
        // templates.
        death.trailRenderer = Make("Trail", wreck.transform).AddComponent<TrailRenderer>();
        death.sparksParticle = sparks;
        death.explosionParticle = explosion;

        _ship = Make("Ship", p);
        Transform graphics = Make("Graphics", _ship.transform).transform;
        GameObject camera = Make("Camera", _ship.transform);
        camera.AddComponent<Camera>();
        _ship.AddComponent<SphereCollider>().radius = 5f;
        _ship.AddComponent<Ship>();
        // Health.TakeDamage clones deathModel at the ship's position and rotation when health runs
        // out.
        _ship.AddComponent<Health>().deathModel = wreck;
        _ship.AddComponent<NetworkIdentity>();
        TransformationSync sync = _ship.AddComponent<TransformationSync>();
        // These fields are private, so they are set by reflection. The graphics child is passed
        // apart from the ship root.
        Set(sync, "_targetTransform", _ship.transform);
        Set(sync, "_graphicsTransform", graphics);
        ShipAudioController audio = _ship.AddComponent<ShipAudioController>();
        audio.mainAudio = _ship.AddComponent<AudioSource>();
        audio.sfxAudio = _ship.AddComponent<AudioSource>();
        audio.playerShip = _ship.GetComponent<Ship>();
        audio.SoundEffects = new[] { Clip("Shot"), Clip("Damage"), Clip("HitConfirm") };
        audio.audioObject = audioObject;
        _ship.AddComponent<ShowLatency>();
        NetworkEvents events = _ship.AddComponent<NetworkEvents>();
        events.disableGameObjectOnJoin = new[] { camera };
        events.disableBehaviourOnJoin = new Behaviour[0];
        // The network transform components are present but disabled. Ship and Health feed position
        // and speed through TransformationSync instead.
        _ship.AddComponent<NetworkTransform>().enabled = false;
        _ship.AddComponent<NetworkTransformChild>().enabled = false;

        _scoreRow = Make("ScoreRow", p);
        // ScoreData is given the row's panel image and five child labels. Under the Prefabs root
        // the row itself never shows.
        ScoreData row = _scoreRow.AddComponent<ScoreData>();
        row.Panel = _scoreRow.AddComponent<Image>();
        row.position = Label("Position", _scoreRow.transform);
        row.userName = Label("Name", _scoreRow.transform);
        row.kills = Label("Kills", _scoreRow.transform);
        row.deaths = Label("Deaths", _scoreRow.transform);
        row.score = Label("Score", _scoreRow.transform);

        _killFeedRow = Make("KillFeedItem", p);
        Set(_killFeedRow.AddComponent<KillFeedItem>(), "_feedText", Label("Text", _killFeedRow.transform));

        _roomRow = Make("RoomListItem", p);
        Set(_roomRow.AddComponent<RoomListItem>(), "_roomNameText", Label("Text", _roomRow.transform));
    }

    static void BuildNetworkManager()
    {
        BuildPrefabs();
        // Tagged NetworkManager and made persistent, so the manager and its prefab wiring outlive
        // the switch from Menu to Main.
        GameObject go = Make("NetworkManager", null, "NetworkManager");
        Object.DontDestroyOnLoad(go);
        CustomNetworkManager manager = go.AddComponent<CustomNetworkManager>();
        manager.playerPrefab = _ship;
        // These scene names match the keys that Program.Start registers in Engine.scenes.
        manager.onlineScene = "Main";
        manager.offlineScene = "Menu";
        manager.maxConnections = 8;
        go.AddComponent<HeadlessServer>();
    }

    public static void BuildMenu()
    {
        // The manager and the prefabs are built only while there is no singleton, so a later
        // return to Menu rebuilds just the UI.
        if (NetworkManager.singleton == null) BuildNetworkManager();

        GameObject ui = Make("UI", null, "UI");
        Transform t = ui.transform;
        EventForwarder forwarder = ui.AddComponent<EventForwarder>();
        GameObject login = Make("UsernamePanel", t);
        login.AddComponent<UsernamePanel>();
        Label("Prompt", login.transform, "Enter a name and pick a colour");
        // The username input is a plain Text, not an InputField; the console's type command writes
        // to it either way.
        forwarder.usernameInputField = Label("UsernameInput", login.transform);
        forwarder.usernamePanel = login;
        forwarder.ipAddressInputField = Label("IPInput", t);
        // The error and lockout panels start inactive, so their child labels show only once a
        // panel is activated.
        forwarder.errorPanel = Make("ErrorPanel", t, "Untagged", false);
        Label("ErrorReason", forwarder.errorPanel.transform);
        forwarder.lockoutPanel = Make("LockoutPanel", t, "Untagged", false);
        Label("Text", forwarder.lockoutPanel.transform, "Connecting...");

        GetLocalIP localIP = ui.AddComponent<GetLocalIP>();
        localIP.IPRawText = Label("LocalIP", t);
        localIP.IPText = Make("LocalIPBox", t).AddComponent<InputField>();
        ui.AddComponent<PlayerPreferences>();
        SetSliderOnEnable sliderOnEnable = ui.AddComponent<SetSliderOnEnable>();
        sliderOnEnable.slider = Make("RoomSizeSlider", t).AddComponent<Slider>();
        sliderOnEnable.key = "RoomSize";

        ui.AddComponent<MatchMaking>();
        JoinGame join = ui.AddComponent<JoinGame>();
        Text status = Label("Status", t);
        // The Status tag lets the same Text be found by tag, and it is also handed to JoinGame's
        // private _status.
        status.gameObject.tag = "Status";
        Set(join, "_status", status);
        Set(join, "_roomListItemPrefab", _roomRow);
        Set(join, "_roomListParent", Make("RoomList", t).transform);
    }

    public static void BuildMain()
    {
        GameObject ui = Make("UI", null, "UI");
        Transform t = ui.transform;
        UIController controller = ui.AddComponent<UIController>();
        EndOfRoundController endOfRound = ui.AddComponent<EndOfRoundController>();
        // The starting text '5:00' follows the m:ss format that UIController.UpdateTime writes.
        controller.timeText = Label("Time", t, "5:00");
        controller.countdownText = Label("Countdown", t);
        // The panel starts inactive; UIController.StopGame activates it and Reset hides it again.
        controller.endOfRoundPanel = Make("EndOfRound", t, "Untagged", false);
        Transform panel = controller.endOfRoundPanel.transform;
        controller.nextMatchText = Label("NextMatch", panel);
        endOfRound.placePanels = new Image[3];
        endOfRound.placeNames = new Text[3];
        endOfRound.placeScores = new Text[3];
        endOfRound.endGameShipRenderTextures = new RawImage[3];
        endOfRound.endGameShips = new GameObject[3];
        // Place1 fills index 0 of all five arrays, so each array lists the places in the same
        // order.
        for (int i = 0; i < 3; i++)
        {
            GameObject place = Make("Place" + (i + 1), panel);
            endOfRound.placePanels[i] = place.AddComponent<Image>();
            endOfRound.placeNames[i] = Label("Name", place.transform);
            endOfRound.placeScores[i] = Label("Score", place.transform);
            endOfRound.endGameShipRenderTextures[i] = Make("ShipRender", place.transform).AddComponent<RawImage>();
            // Podium ships are inactive roots outside the UI. Each holds a Model carrying
            // EndgameColor, which needs the Renderer added just before it.
            endOfRound.endGameShips[i] = Make("PodiumShip" + (i + 1), null, "Untagged", false);
            GameObject model = Make("Model", endOfRound.endGameShips[i].transform);
            model.AddComponent<Renderer>();
            model.AddComponent<EndgameColor>();
        }

        Scoreboard scoreboard = Make("Scoreboard", t).AddComponent<Scoreboard>();
        // Rows are listed under the scoreboard's own transform.
        scoreboard.playerListTransform = scoreboard.transform;
        scoreboard.playerScoreObject = _scoreRow;
        Set(Make("KillFeed", t).AddComponent<KillFeed>(), "_killFeedItemPrefab", _killFeedRow);

        // Each of the three sources gets one named clip. PrepareMusicController later makes them
        // loop.
        MusicController music = Make("Music", null, "Music").AddComponent<MusicController>();
        music.warmupTheme = music.gameObject.AddComponent<AudioSource>();
        music.mainTheme = music.gameObject.AddComponent<AudioSource>();
        music.endTheme = music.gameObject.AddComponent<AudioSource>();
        music.warmupTheme.clip = Clip("WarmupTheme");
        music.mainTheme.clip = Clip("MainTheme");
        music.endTheme.clip = Clip("EndTheme");

        // Awake runs in creation order once the whole scene is built, so GameManager wakes after
        // the UI, scoreboard and music objects.
        Make("GameManager").AddComponent<GameManager>();
        GameObject camera = Make("Main Camera", null, "MainCamera");
        camera.transform.position = new Vector3(0, 100, -150);
        camera.AddComponent<Camera>();
        // The show command's OnDrawGizmos broadcast reaches this component.
        camera.AddComponent<CameraFrustumGizmo>();

        for (int i = 0; i < 4; i++)
        {
            // The four points are tagged Respawn, and Health.Awake collects them by that tag.
            Transform spawn = Make("SpawnPoint" + (i + 1), null, "Respawn").transform;
            spawn.rotation = Quaternion.Euler(0, 90 * i, 0);
            // Each point is turned 90 degrees further and placed 100 units back along its own
            // forward, so all four face the origin: i = 1 gives (-100, 0, 0) facing +x.
            spawn.position = spawn.rotation * new Vector3(0, 0, -100);
        }
    }
}
