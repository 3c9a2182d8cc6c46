using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using System.Collections.Generic;



public class CustomNetworkManager : NetworkManager
{
    private uint _playerCount = 0;
    public bool LANGame = false;
    private bool _isHost = false;
    public bool loggedIn = false;

    [SerializeField]
    private uint _maxLocalPlayerCount = 8;

    public string userName = string.Empty;
    public Color userColor = Color.white;

    private EventForwarder _eventForwarder;

    /// <summary>
    /// Every mode writes this port into the singleton before starting, so host and clients always
    /// agree.
    /// </summary>
    private int networkPort = 55454;

    public void SetUserName(string un)
    {
        userName = un;
        loggedIn = true;
    }

    public void LogOut()
    {
        loggedIn = false;
    }

    public void SetUserColor(Color c)
    {
        userColor = c;
    }


    public void FindComponents()
    {
        _eventForwarder = GameObject.FindGameObjectWithTag("UI").GetComponent<EventForwarder>();
    }




    /// -------------------------------------
    /// headless hosting just for lan.


    public void HeadlessServerHostLan()
    {
        // Same steps as StartHostButton, kept as a separate entry point for hosting without the
        // menu.
        SetPort();
        LANGame = true;
        NetworkManager.singleton.StartHost();
    }


    //-----------------------------------------------------

    public void StartHostButton()
    {
        SetPort();
        LANGame = true;
        NetworkManager.singleton.StartHost();
    }

    public void JoinGameButton()
    {
        SetPort();
        LANGame = true;
        NetworkManager.singleton.StartClient();


    }

    public void SetIP(string ip)
    {
        NetworkManager.singleton.networkAddress = ip;
    }

    void SetPort()
    {
        NetworkManager.singleton.networkPort = networkPort;
    }

    /// <summary>
    /// Marks the session as matchmaker-based so StopHostButton takes the DestroyMatch path.
    /// </summary>
    public override void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        _isHost = true;
        this.LANGame = false;
        base.OnMatchCreate(success, extendedInfo, matchInfo);
    }

    public void StopHostButton()
    {

        if (LANGame)
        {
            // For LAN, both host and client halves are stopped, plus the matchmaker if one was
            // started.
            NetworkManager.singleton.StopHost();
            NetworkManager.singleton.StopClient();
            NetworkManager.singleton.StopMatchMaker();

        }
        else
        {


            // The online match is removed from the matchmaker before the host stops.
            NetworkManager.singleton.matchMaker.DestroyMatch(NetworkManager.singleton.matchInfo.networkId, 0, OnMatchDestroyed);
            NetworkManager.singleton.StopHost();
            NetworkManager.singleton.StopMatchMaker();
        }

    }

    void OnApplicationQuit()
    {
        // Only the Main scene has a running session to shut down on quit.
        if (Application.loadedLevelName == "Main")
            StopHostButton();
    }

    public void OnMatchDestroyed(bool success, string extendedInfo)
    {
        Debug.Log("Match destroyed");
    }

    public void OnConnectionDrop(bool success, string extendedInfo)
    {
        Debug.Log("Connection Droppped");
    }

    public bool CheckPlayerCapacity()
    {
        // True while a slot is still free under maxConnections.
        return NetworkManager.singleton.maxConnections > NetworkManager.singleton.numPlayers;
    }

    /// <summary>
    /// Called on the server when a new client connects.
    /// <para>Unity calls this on the Server when a Client connects to it.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
        Debug.Log("Client joined server");


        // numPlayers counts players already added, so the connecting client is not yet included.
        Debug.Log("Number of players: " + CustomNetworkManager.singleton.numPlayers + "/" + _maxLocalPlayerCount);

        // Adding this client would exceed the local cap, so the connection is dropped at once;
        // with the default cap of 8, the ninth is refused.
        if (CustomNetworkManager.singleton.numPlayers + 1 > _maxLocalPlayerCount)
        {

            conn.Dispose();
            conn.Disconnect();
        }
    }
    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>This is called on the client when it disconnects from the server. Override this method to do custom logic when a player leaves the server. The true indicates stopping the client always.</para>
    /// </summary>
    /// <param name="conn">Connection to a server.</param>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        // Error display is delayed so the UI scene has time to load before it is looked up.
        StartCoroutine(ShowError());

        Debug.Log("Disconnected from server");
    }

    /// <summary>
    /// Called on clients when a network error occurs.
    /// <para>Unity calls this on the Client when the Server sends an error message from either the Transport layer, or by using the built-in API calls ServerChangeScene() or ServerSceneChanged().</para>
    /// </summary>
    /// <param name="conn">Connection to a server.</param>
    /// <param name="errorCode">Error code.</param>
    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        base.OnClientError(conn, errorCode);
        FindComponents();
        _eventForwarder.CreateErrorPanel("Error joining Server. Check to make sure your IP is valid!");

    }

    //show an error with a little bit of delay through the eventforwarder
    private IEnumerator ShowError()
    {
        yield return new WaitForSeconds(1);
        // The UI object is looked up fresh here, since the one cached earlier may belong to a
        // scene that was unloaded.
        FindComponents();
        _eventForwarder.CreateErrorPanel("Match disconnected:\n Game is full or has ended");
    }


}
