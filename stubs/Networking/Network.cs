// Stand-in for the game engine's built-in networking (UnityEngine.Networking): server, clients,
// spawned objects and the manager's callbacks, all in one process. Written from the game scripts'
// calls. With no code weaver, commands and RPCs are plain calls, as on a host, and a SyncVar's hook
// is called on the next frame after its field changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking {
    public struct NetworkInstanceId {
        public uint Value;

        public NetworkInstanceId(uint value) { Value = value; }

        /// <summary>
        /// Values compare only through Equals here, while Unity's NetworkInstanceId also has == and
        /// != operators and IsEmpty.
        /// </summary>
        public override bool Equals(object o) { return o is NetworkInstanceId && ((NetworkInstanceId)o).Value == Value; }
        public override int GetHashCode() { return (int)Value; }
    }

    public class PlayerController {
        public short playerControllerId;
        public GameObject gameObject;
    }

    public class NetworkIdentity : MonoBehaviour {
        public NetworkInstanceId netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }

        internal void StartOnServer() {
            isServer = true;
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnStartServer();
        }

        internal void StartOnClient() {
            isClient = true;
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) {
                b.OnStartClient();
                b.seen = b.SyncVars().Select(f => f.GetValue(b)).ToArray();
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour {
        static readonly Dictionary<Type, FieldInfo[]> hooked = new Dictionary<Type, FieldInfo[]>();
        internal object[] seen;

        NetworkIdentity identity { get { return GetComponent<NetworkIdentity>(); } }

        public bool isServer { get { return identity && identity.isServer; } }
        public bool isClient { get { return identity && identity.isClient; } }
        public bool isLocalPlayer { get { return identity && identity.isLocalPlayer; } }
        public NetworkInstanceId netId { get { return identity ? identity.netId : new NetworkInstanceId(); } }
        public NetworkConnection connectionToClient { get { return identity ? identity.connectionToClient : null; } }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }

        internal FieldInfo[] SyncVars() {
            FieldInfo[] fields;
            if (!hooked.TryGetValue(GetType(), out fields)) {
                hooked[GetType()] = fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => !string.IsNullOrEmpty(f.GetCustomAttribute<SyncVarAttribute>()?.hook)).ToArray();
            }
            return fields;
        }

        /// <summary>
        /// Calls the hook of each SyncVar whose value changed since it was last seen.
        /// </summary>
        internal void CheckSyncVars() {
            FieldInfo[] fields = SyncVars();
            for (int i = 0; i < fields.Length; i++) {
                object value = fields[i].GetValue(this);
                if (Equals(value, seen[i])) continue;
                seen[i] = value;
                Runner.Send(this, fields[i].GetCustomAttribute<SyncVarAttribute>().hook, value);
            }
        }
    }

    public static class NetworkServer {
        const short AddPlayerMsg = 1;
        static readonly List<NetworkConnection> all = new List<NetworkConnection>();
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly Dictionary<NetworkInstanceId, GameObject> spawned = new Dictionary<NetworkInstanceId, GameObject>();
        static uint lastNetId;
        internal static NetworkConnection hostConnection;

        /// <summary>
        /// Indexed by connection id; the host's own client is connection 0.
        /// </summary>
        public static ReadOnlyCollection<NetworkConnection> connections { get { return all.AsReadOnly(); } }

        internal static void Reset() {
            all.Clear();
            handlers.Clear();
            spawned.Clear();
            NetworkConnection.queue.Clear();
            NetworkClient.allClients.Clear();
            hostConnection = null;
        }

        internal static void Pump() {
            NetworkConnection.Deliver();
            foreach (GameObject go in spawned.Values.ToArray()) {
                if (!go) continue;
                foreach (NetworkBehaviour b in go.GetComponents<NetworkBehaviour>()) {
                    if (b.seen != null) b.CheckSyncVars();
                }
            }
        }

        /// <summary>
        /// Gives the scene's network objects their ids and starts them on the server.
        /// </summary>
        internal static void Start() {
            RegisterHandler(AddPlayerMsg, msg => NetworkManager.singleton.OnServerAddPlayer(msg.conn, msg.reader.ReadInt16()));
            foreach (NetworkIdentity identity in Runner.Live<NetworkIdentity>().ToList()) {
                Spawn(identity.gameObject, null);
            }
        }

        internal static void AddPlayerRequest(NetworkConnection conn, short playerControllerId) {
            NetworkWriter writer = new NetworkWriter();
            writer.Write(playerControllerId);
            NetworkConnection.queue.Enqueue((conn.peer, AddPlayerMsg, writer.ToArray()));
        }

        static void Spawn(GameObject go, NetworkConnection owner) {
            NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(++lastNetId);
            identity.connectionToClient = owner;
            spawned[identity.netId] = go;
            identity.StartOnServer();
            if (hostConnection != null) identity.StartOnClient();
        }

        internal static NetworkConnection Accept(NetworkClient client) {
            NetworkConnection server = new NetworkConnection { connectionId = all.Count, handlers = handlers };
            NetworkConnection local = new NetworkConnection { connectionId = server.connectionId, handlers = client.handlers, playerControllers = server.playerControllers };
            server.peer = local;
            local.peer = server;
            all.Add(server);
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerConnect(server);
            return local;
        }

        internal static void Disconnect(NetworkConnection server) {
            all[server.connectionId] = null;
            server.peer.peer = null;
            server.peer = null;
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(server);
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }
        public static void UnregisterHandler(short msgType) { handlers.Remove(msgType); }

        public static bool SendToAll(short msgType, MessageBase msg) {
            foreach (NetworkConnection conn in all) {
                if (conn != null) conn.Send(msgType, msg);
            }
            return true;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) {
            GameObject go;
            return spawned.TryGetValue(netId, out go) && go ? go : null;
        }

        /// <summary>
        /// Spawns the player object: OnStartServer, OnStartClient and, for the host's own
        /// connection, OnStartLocalPlayer. A connection's players lie at their id's index; refused
        /// while that id still has a live player object.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId) {
            while (conn.playerControllers.Count <= playerControllerId) conn.playerControllers.Add(new PlayerController());
            if (conn.playerControllers[playerControllerId].gameObject) {
                Debug.LogError("AddPlayerForConnection: player " + playerControllerId + " already in use");
                return false;
            }
            conn.playerControllers[playerControllerId] = new PlayerController { playerControllerId = playerControllerId, gameObject = player };
            Spawn(player, conn);
            if (conn == hostConnection) {
                player.GetComponent<NetworkIdentity>().isLocalPlayer = true;
                foreach (NetworkBehaviour b in player.GetComponents<NetworkBehaviour>()) b.OnStartLocalPlayer();
            }
            return true;
        }

        public static void DestroyPlayersForConnection(NetworkConnection conn) {
            // This uses plain Object.Destroy, so the spawned table keeps its entry and no client
            // is told, while Unity removes the object through its network destroy.
            foreach (PlayerController pc in conn.playerControllers) Object.Destroy(pc.gameObject);
            conn.playerControllers.Clear();
        }
    }

    public class NetworkClient {
        public static List<NetworkClient> allClients = new List<NetworkClient>();
        internal readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        public NetworkClient() { allClients.Add(this); }

        public static bool active { get { return allClients.Count > 0; } }

        public NetworkConnection connection { get; private set; }

        /// <summary>
        /// Connects to the server running in this process.
        /// </summary>
        public void Connect(string serverIp, int serverPort) { connection = NetworkServer.Accept(this); }

        public void Disconnect() {
            if (connection != null && connection.peer != null) NetworkServer.Disconnect(connection.peer);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }
        public bool Send(short msgType, MessageBase msg) { return connection != null && connection.Send(msgType, msg); }
        public bool SendByChannel(short msgType, MessageBase msg, int channelId) { return connection != null && connection.SendByChannel(msgType, msg, channelId); }
        /// <summary>
        /// This always returns 0, while Unity's client reports the measured round-trip time in
        /// milliseconds.
        /// </summary>
        public int GetRTT() { return 0; }
    }

    public static class ClientScene {
        static NetworkConnection readyConnection;

        public static GameObject FindLocalObject(NetworkInstanceId netId) { return NetworkServer.FindLocalObject(netId); }

        public static bool Ready(NetworkConnection conn) {
            readyConnection = conn;
            return true;
        }

        public static bool AddPlayer(short playerControllerId) { return AddPlayer(readyConnection, playerControllerId); }

        /// <summary>
        /// Asks the server for a player object; refused while that player still exists.
        /// </summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId) {
            if (readyConn == null || !readyConn.isConnected) return false;
            if (readyConn.playerControllers.Any(pc => pc.playerControllerId == playerControllerId && pc.gameObject)) {
                Debug.LogError("ClientScene.AddPlayer: player " + playerControllerId + " already in use");
                return false;
            }
            NetworkServer.AddPlayerRequest(readyConn, playerControllerId);
            return true;
        }
    }

    public class NetworkStartPosition : MonoBehaviour {
        void Awake() { NetworkManager.startPositions.Add(transform); }
        void OnDestroy() { NetworkManager.startPositions.Remove(transform); }
    }

    public class NetworkManager : MonoBehaviour {
        public static NetworkManager singleton;
        internal static readonly List<Transform> startPositions = new List<Transform>();
        int nextStart;

        public NetworkClient client;
        public GameObject playerPrefab;

        /// <summary>
        /// Starts the server, then the host's own client as connection 0.
        /// </summary>
        public NetworkClient StartHost() {
            StartServer();
            client = new NetworkClient();
            OnStartClient(client);
            client.Connect("localhost", 0);
            NetworkServer.hostConnection = client.connection.peer;
            foreach (NetworkIdentity identity in Runner.Live<NetworkIdentity>().ToList()) {
                if (!identity.isClient && identity.isServer) identity.StartOnClient();
            }
            OnClientConnect(client.connection);
            return client;
        }

        public bool StartServer() {
            singleton = this;
            NetworkServer.Start();
            OnStartServer();
            return true;
        }

        public Transform GetStartPosition() {
            if (startPositions.Count == 0) return null;
            // Start positions are always taken in turn, in the order they woke, while Unity's
            // manager picks at random unless its spawn method is set to round robin.
            return startPositions[nextStart++ % startPositions.Count];
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { NetworkServer.DestroyPlayersForConnection(conn); }

        /// <summary>
        /// This is empty in this stub, so no player object is made unless a subclass overrides it,
        /// while Unity's base method instantiates playerPrefab at a start position and calls
        /// AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        /// <summary>
        /// This is empty here, while Unity's base method destroys the player's object across the
        /// network.
        /// </summary>
        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player) { }

        public virtual void OnClientConnect(NetworkConnection conn) {
            ClientScene.Ready(conn);
            // Player 0 is always requested here, while Unity's base method does so only when the
            // manager's autoCreatePlayer is set.
            ClientScene.AddPlayer(conn, 0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) { }
    }
}
