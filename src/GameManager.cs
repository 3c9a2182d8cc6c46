/*
 * Runs the match lifecycle on the server. A Submit press respawns and locks every ship, then
 * starts a client countdown, and three seconds later it unlocks the ships and starts the
 * five-minute clock. When the clock hits zero it locks ships, ranks players by kills minus deaths
 * into three synced place ids, then counts down to Reset, which restores the timers and respawns
 * everyone. SyncVar hooks push timer values into client UIs, and ClientRpc methods switch UI
 * screens and music themes. A static dictionary of ships, keyed by network id string, supplies
 * every pass over the players.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

[NetworkSettings(channel = 1, sendInterval = 1f)]
public class GameManager : NetworkBehaviour {
    /// <summary>
    /// Set by the first GameManager to wake; later ones only log an error and leave it pointing at
    /// the first.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// KillFeed adds its OnKill handler to this callback a second after its own Start.
    /// </summary>
    public delegate void OnPlayerKilledCallback(string playerName, Color playerColor, string sourceName, Color sourceColor);
    public OnPlayerKilledCallback onPlayerKilledCallback;

    private UIController _ui;
    private MusicController music;

    //Constants
    private const float MATCH_TIME_IN_SECONDS = 300f; //5 Minutes
    /// <summary>
    /// The hook runs on clients whenever the server changes this, forwarding the remaining seconds
    /// to the UI; Update lowers it only while gameActive.
    /// </summary>
    [SyncVar(hook = "OnGameTimeChange")] public float gameTimeInSeconds = MATCH_TIME_IN_SECONDS;
    /// <summary>
    /// Only counts down after gameOver is set; reaching zero triggers Reset.
    /// </summary>
    [SyncVar(hook = "OnSecondsForNextMatchChange")] public float secondsUntilNextMatch = 30f;
    /// <summary>
    /// On the server this is copied in Start from the CustomNetworkManager's menu setting, then
    /// synced to clients.
    /// </summary>
    [SyncVar] public bool LANGame = true;
    [SyncVar] public bool gameActive = false;
    /// <summary>
    /// Holds the netId value of the ranked ship, or the Invalid id when that place is empty.
    /// </summary>
    [SyncVar] public uint place1_id = NetworkInstanceId.Invalid.Value;
    [SyncVar] public uint place2_id = NetworkInstanceId.Invalid.Value;
    [SyncVar] public uint place3_id = NetworkInstanceId.Invalid.Value;
    /// <summary>
    /// Stays true from the Submit press until Reset, so Submit is ignored during the countdown, the
    /// match and the post-match wait.
    /// </summary>
    [SyncVar] private bool startingGame = false;
    [SyncVar] private bool gameOver = false;
    /// <summary>
    /// Set right after Reset so Update skips all timer logic until the next Submit clears it.
    /// </summary>
    [SyncVar] private bool resettingGame = false;

    /// <summary>
    /// Server-only reset, called from Update when the next-match countdown reaches zero: clears
    /// places and timers, unlocks ships, resets client UI and music, and respawns ships with zero
    /// scores.
    /// </summary>
    void Reset()
    {
        if (isServer)
        {
            place1_id = NetworkInstanceId.Invalid.Value;
            place2_id = NetworkInstanceId.Invalid.Value;
            place3_id = NetworkInstanceId.Invalid.Value;

            gameActive = false;
            gameTimeInSeconds = MATCH_TIME_IN_SECONDS;
            secondsUntilNextMatch = 30f;
            startingGame = false;
            gameOver = false;

            //Reset guns and other variables on all ships
            ToggleLockAllPlayers(false);

            RpcResetUI();
            RespawnAllPlayers();
            // Update sets this back to true immediately after Reset returns, so this false does
            // not last.
            resettingGame = false;

            Debug.Log("RESET!");
        }
    }

    void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Multiple Game Managers in Scene!");
        }
        else
        {
            instance = this;
        }

        if (isServer)
        {
            place1_id = NetworkInstanceId.Invalid.Value;
            place2_id = NetworkInstanceId.Invalid.Value;
            place3_id = NetworkInstanceId.Invalid.Value;
        }

    }

    void Start()
    {
        // Requires scene objects tagged UI and Music; the SyncVar hooks and RPCs all dereference
        // _ui and music.
        _ui = GameObject.FindGameObjectWithTag("UI").GetComponent<UIController>();
        music = GameObject.FindGameObjectWithTag("Music").GetComponent<MusicController>();
        music.PrepareMusicController();

        //Get checkbox from menu and use to adjust settings
        if (isServer)
        {
            LANGame = GameObject.FindGameObjectWithTag("NetworkManager").GetComponent<CustomNetworkManager>().LANGame;
        }
    }

    void OnGameTimeChange(float t)
    {
        _ui.UpdateTime(t);
    }

    void OnSecondsForNextMatchChange(float t)
    {
        _ui.UpdateNextMatchCountdown(t);
    }

    void Update()
    {
        // Match logic is server-authoritative; clients only react through SyncVar hooks and RPCs.
        if (!isServer) return;

        if (Input.GetButtonDown("Submit") && !gameActive && !startingGame)
        {
            //Reset all ships as soon as the button is pressed
            startingGame = true;
            RespawnAllPlayers();
            ToggleLockAllPlayers(true);

            //Show the Countdown GUI
            RpcStartCountdown();
            resettingGame = false;

            // The three-second delay matches the one RpcStartCountdown waits before starting the
            // main theme.
            Invoke("StartGame", 3f); //Waits until the countdown finished to begin the game
        }
        if (!resettingGame)
        {
            if (gameActive)
            {
                // At 60 fps each frame subtracts about 0.0167, so the 300-second match lasts
                // roughly 18000 frames.
                gameTimeInSeconds -= Time.deltaTime;
                if (gameTimeInSeconds <= 0f)
                {
                    // Clamped so the UI never shows a negative time; clearing gameActive routes
                    // the next frame into the end-of-match branch.
                    gameTimeInSeconds = 0f;
                    gameActive = false;
                }
            }
            else //The game is over and the time has run out
            {
                // Before the first match the clock still holds 300, so this branch does nothing
                // while waiting for Submit.
                if (gameTimeInSeconds <= 0f)
                {
                    // gameOver makes locking, stopping and ranking run once per match.
                    if (!gameOver)
                    {
                        ToggleLockAllPlayers(true);
                        RpcStopGame();
                        //Do stuff like determine winner
                        GetTopThreePlayers(GetFinalStats());
                        gameOver = true;
                    }
                    //Reset the game after a while
                    if (gameOver)
                    {
                        secondsUntilNextMatch -= Time.deltaTime;
                        if (secondsUntilNextMatch <= 0f)
                        {
                            secondsUntilNextMatch = 0f;
                            Reset();
                            resettingGame = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a K−D key per ship, sorts ships by those keys ascending, then reverses to descending.
    /// Example: ships at 5/2, 1/4 and 4/0 give keys 3, −3 and 4, so the order is 4/0, 5/2, 1/4.
    /// Array.Sort is not stable, so the order of tied ships is unspecified. Returns null off the
    /// server.
    /// </summary>
    Ship[] GetFinalStats()
    {
        if (isServer)
        {
            Ship[] finalPlayersArray = GetAllPlayers();
            int[] KDArray = new int[finalPlayersArray.Length];

            int index = 0;
            foreach (Ship player in finalPlayersArray)
            {
                KDArray[index] = player.kills - player.deaths; //K - D = KD
                ++index;
            }
            // Only the ship array is reversed; KDArray stays ascending and is discarded.
            System.Array.Sort(KDArray, finalPlayersArray);
            System.Array.Reverse(finalPlayersArray);

            return finalPlayersArray;
        }
        return null;
    }

    /// <summary>
    /// The places not set here keep the Invalid id from the last reset.
    /// </summary>
    void GetTopThreePlayers(Ship[] finalPlayerArray)
    {
        // With more than three ships, only the first three entries of the ranked array are read.
        if (isServer)
        {
            if (finalPlayerArray.Length >= 3)
            {
                place1_id = finalPlayerArray[0].netId.Value;
                place2_id = finalPlayerArray[1].netId.Value;
                place3_id = finalPlayerArray[2].netId.Value;
            }
            else if (finalPlayerArray.Length == 2)
            {
                place1_id = finalPlayerArray[0].netId.Value;
                place2_id = finalPlayerArray[1].netId.Value;
            }
            else if (finalPlayerArray.Length == 1) //Just one player in a match, which is pointless
            {
                place1_id = finalPlayerArray[0].netId.Value;
            }
        }
    }

    /// <summary>
    /// Invoked by name three seconds after Submit.
    /// </summary>
    private void StartGame()
    {
        ToggleLockAllPlayers(false);
        gameActive = true;
    }

    [ClientRpc]
    private void RpcResetUI()
    {
        _ui.Reset();
        music.PlayWarmupTheme();
    }

    [ClientRpc]
    private void RpcStopGame()
    {
        _ui.StopGame();
        music.PlayEndTheme();
    }

    /// <summary>
    /// The game time passed in is the full match length, because Reset or the initial value
    /// restored it.
    /// </summary>
    [ClientRpc]
    private void RpcStartCountdown()
    {
        music.FadeAll();
        _ui.InitiateCountdown(gameTimeInSeconds);
        Invoke("DelayMainMusicTheme", 3f);
    }

    void DelayMainMusicTheme()
    {
        music.PlayMainTheme();
    }

    /// <summary>
    /// Called on the server when a match starts or is reset.
    /// </summary>
    public void RespawnAllPlayers()
    {
        if (isServer)
        {
            Ship[] allPlayers = GetAllPlayers();
            // Returning early on an empty list keeps allPlayers[0] from being read.
            if (allPlayers.Length == 0) return;

            // Uses the first ship's spawn point count for all ships.
            int numberOfSpawnPoints = allPlayers[0].GetComponent<Health>().spawnPoints.Length;
            // The spawn index wraps at the first ship's spawn point count: five ships with four
            // points get indices 0, 1, 2, 3, 0.
            int spawnPointIndex = 0;
            foreach (Ship player in allPlayers)
            {
                player.kills = 0; //If needed, this syncs automatically
                player.deaths = 0;
                player._health.SetHealthToMax();
                // The respawn itself is an RPC, so it runs on clients.
                player.GetComponent<Health>().RpcRespawnSpecific(spawnPointIndex);
                ++spawnPointIndex;
                if (spawnPointIndex >= numberOfSpawnPoints) { spawnPointIndex = 0; }
            }
        }
    }

    /// <summary>
    /// Called on the server to toggle all player ship controls,
    /// if the game is not active or when a match is not ready.
    /// </summary>
    public void ToggleLockAllPlayers(bool toggle)
    {
        // true locks every ship's controls; false unlocks them.
        if (isServer)
        {
            Ship[] allPlayers = GetAllPlayers();
            foreach (Ship player in allPlayers)
            {
                player.lockControls = toggle;
            }
        }
    }


    #region Player Tracking

    /// <summary>
    /// Destroyed ships compare equal to null under Unity's overloaded equality; RemoveNullKeys
    /// drops them.
    /// </summary>
    public static Dictionary<string, Ship> players = new Dictionary<string, Ship>();

    /// <summary>
    /// A duplicate id overwrites the earlier ship instead of throwing.
    /// </summary>
    public static void RegisterPlayer(string _netID, Ship _playerShip)
    {
        if (players.ContainsKey(_netID))
        {
            //Replaces players so there isn't a bunch of them
            players[_netID] = _playerShip;
        }
        else
        {
            players.Add(_netID, _playerShip);
        }
        Debug.Log("Registered Player: " + _netID + " at NetID: " + _netID);
    }

    /// <summary>
    /// Removing an absent id is a no-op.
    /// </summary>
    public static void UnregisterPlayer(string _playerID)
    {
        players.Remove(_playerID);
        RemoveNullKeys();
        Debug.Log("Unregistered Player: " + _playerID);
    }

    public static Ship GetPlayer(string _playerID)
    {
        if (players.ContainsKey(_playerID))
        {
            return players[_playerID];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a fresh array in dictionary enumeration order, which is not guaranteed to match
    /// registration order.
    /// </summary>
    public static Ship[] GetAllPlayers()
    {
        RemoveNullKeys();
        return players.Values.ToArray();
    }

    public static void RemoveNullKeys()
    {
        // Builds a new dictionary rather than removing entries during enumeration, which
        // Dictionary does not allow.
        players = players.Where(kv => kv.Value != null).ToDictionary(kv => kv.Key, kv => kv.Value);
    }
    #endregion

}
