// Stand-in for the Unity engine's UNet networking in host mode: this process is the server and its
// only real client. Commands and RPCs are plain calls; SyncVar hooks run after each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ClientAttribute : Attribute { }
    public class ClientCallbackAttribute : Attribute { }

    public class NetworkSettingsAttribute : Attribute
    {
        public int channel;
        public float sendInterval;
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; private set; }
        public static NetworkInstanceId Invalid { get { return new NetworkInstanceId(uint.MaxValue); } }
        public override string ToString() { return Value.ToString(); }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal NetworkInstanceId _netId;
        internal bool _spawned, _local;
        internal Dictionary<FieldInfo, object> _synced = new Dictionary<FieldInfo, object>();

        public NetworkInstanceId netId { get { return _netId; } }
        public bool isServer { get { return _spawned && NetworkServer.active; } }
        public bool isLocalPlayer { get { return _local; } }

        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    /// <summary>
    /// Empty here, so clients' copies are never moved, unlike Unity's NetworkTransform, which sends
    /// the object's position and rotation over the network.
    /// </summary>
    public class NetworkTransform : Behaviour { }

    /// <summary>
    /// Empty here, unlike Unity's NetworkTransformChild, which synchronises a child object's
    /// transform.
    /// </summary>
    public class NetworkTransformChild : Behaviour { }

    public static class NetworkServer
    {
        public static bool active;
        internal static uint _nextId = 1;
        static List<NetworkBehaviour> _spawned = new List<NetworkBehaviour>();

        public static void Spawn(GameObject obj) { Spawn(obj, false); }

        internal static void Spawn(GameObject obj, bool localPlayer)
        {
            var behaviours = obj._components.OfType<NetworkBehaviour>().ToList();
            var id = new NetworkInstanceId(_nextId++);
            foreach (NetworkBehaviour nb in behaviours)
            {
                nb._netId = id;
                nb._spawned = true;
                nb._local = localPlayer;
                for (Type t = nb.GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetCustomAttribute<SyncVarAttribute>()?.hook != null) nb._synced[f] = f.GetValue(nb);
                _spawned.Add(nb);
            }
            foreach (NetworkBehaviour nb in behaviours) Engine.Safe(nb.OnStartClient);
            if (localPlayer)
                foreach (NetworkBehaviour nb in behaviours) Engine.Safe(nb.OnStartLocalPlayer);
        }

        internal static void SpawnSceneObjects()
        {
            foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy && !o._persistent).ToList())
                if (go._components.OfType<NetworkBehaviour>().Any(nb => !nb._spawned)) Spawn(go, false);
        }

        internal static void SyncHooks()
        {
            _spawned.RemoveAll(nb => nb._destroyed);
            foreach (NetworkBehaviour nb in _spawned.ToList())
                foreach (KeyValuePair<FieldInfo, object> pair in nb._synced.ToList())
                {
                    object value = pair.Key.GetValue(nb);
                    if (Equals(value, pair.Value)) continue;
                    nb._synced[pair.Key] = value;
                    MethodInfo hook = Engine.Method(nb.GetType(), pair.Key.GetCustomAttribute<SyncVarAttribute>().hook);
                    Engine.Safe(() => hook.Invoke(nb, new[] { value }));
                }
        }
    }

    public class NetworkClient
    {
        public static bool active;
        public string serverIp;
        public int serverPort;

        /// <summary>
        /// Always 0 here; Unity reports the measured round-trip time to the server in milliseconds.
        /// </summary>
        public int GetRTT() { return 0; }
    }

    public class NetworkConnection : IDisposable
    {
        internal bool _closed, _local;
        public GameObject playerObject { get; internal set; }

        public void Dispose() { }

        /// Closes the connection; the player it had is destroyed.
        public void Disconnect()
        {
            _closed = true;
            if (playerObject != null) Object.Destroy(playerObject);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        public string onlineScene = "", offlineScene = "", networkAddress = "localhost";
        public int networkPort = 7777, maxConnections = 4;
        public NetworkClient client;
        public NetworkMatch matchMaker;
        public MatchInfo matchInfo;
        List<NetworkConnection> _connections = new List<NetworkConnection>();

        public int numPlayers { get { return _connections.Count(c => c.playerObject != null); } }

        void Awake()
        {
            singleton = this;
        }

        public NetworkClient StartHost()
        {
            NetworkServer.active = NetworkClient.active = true;
            client = new NetworkClient();
            Engine.LoadScene(onlineScene, () =>
            {
                NetworkServer.SpawnSceneObjects();
                AcceptConnection(true);
            });
            return client;
        }

        /// A client connects to this host: the local one, or another machine's.
        public NetworkConnection AcceptConnection(bool local)
        {
            var conn = new NetworkConnection { _local = local };
            OnServerConnect(conn);
            if (conn._closed) return conn;
            _connections.Add(conn);
            conn.playerObject = Instantiate(playerPrefab);
            NetworkServer.Spawn(conn.playerObject, local);
            return conn;
        }

        /// No other machine runs the game here, so the client never reaches a host.
        public NetworkClient StartClient()
        {
            NetworkClient.active = true;
            client = new NetworkClient { serverIp = networkAddress, serverPort = networkPort };
            var conn = new NetworkConnection();
            // Unity would try to connect to networkAddress and networkPort; here every attempt
            // ends on a later frame with an error and then OnClientDisconnect, whose base version
            // stops the client.
            Engine.Later(() =>
            {
                OnClientError(conn, 6);
                OnClientDisconnect(conn);
            });
            return client;
        }

        public void StopHost()
        {
            NetworkServer.active = false;
            StopClient();
        }

        public void StopClient()
        {
            NetworkClient.active = false;
            _connections.Clear();
            Engine.LoadScene(offlineScene);
        }

        public void StartMatchMaker()
        {
            matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public void StopMatchMaker()
        {
            if (matchMaker != null) Destroy(matchMaker);
            matchMaker = null;
            matchInfo = null;
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }

        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (!success) return;
            this.matchInfo = matchInfo;
            StartHost();
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (!success) return;
            this.matchInfo = matchInfo;
            StartClient();
        }
    }
}
