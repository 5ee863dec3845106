/*
 * Extends Unity's NetworkManager to spawn players, track admin rights and expose lifecycle hooks.
 * Each server and client lifecycle override updates the isServer, isClient and isClientAdmin flags
 * and then invokes the matching UnityAction if one is assigned, so other code can subscribe
 * without subclassing. Admin rights live in the admins dictionary, keyed by connection id. A
 * client sends its password through RequestAdmin, the server checks it against adminPassword and
 * replies, and the entry is dropped when that connection disconnects.
 */
using RalbeNix.Messages;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace RalbeNix {
    public class GameManager : NetworkManager {
        public static GameManager instance;
        public NetworkConnection clientConn;

        public UnityAction startServer;
        public UnityAction stopServer;
        public UnityAction<NetworkClient> startClient;
        public UnityAction stopClient;
        public UnityAction<NetworkConnection> serverConnect;
        public UnityAction<NetworkConnection> serverDisconnect;
        public UnityAction<NetworkConnection> clientConnect;
        public UnityAction<NetworkConnection> clientDisconnect;

        public bool isServer;
        public bool isClient;
        public bool isClientAdmin;
        public bool isDedicatedServer;

        public string adminPassword = string.Empty;
        public Dictionary<int, NetworkConnection> admins = new Dictionary<int, NetworkConnection>();

        // Use this for initialization
        void Awake() {
            // Awake stores this component in a static field, so if there are several, the last
            // GameManager to wake is the one reached through instance.
            instance = this;
        }

        // Use this for initialization
        void Start() {
        }

        // Update is called once per frame
        void Update() {

        }

        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) {
            Transform spawn = GetStartPosition();
            GameObject player = (GameObject)Instantiate(playerPrefab, spawn.position, spawn.rotation);
            Player p = player.GetComponent<Player>();
            // Each player records the network id of the scene object named Players and its owning
            // connection id before it is registered with the server.
            p.parentNetId = GameObject.Find("Players").GetComponent<NetworkIdentity>().netId;
            p.connectionId = conn.connectionId;

            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player) {
            base.OnServerRemovePlayer(conn, player);
        }

        public override void OnStartServer() {
            NetworkServer.RegisterHandler(RalbeNixMessageType.AdminRequest, OnServerReceivedAdminRequest);

            isServer = true;
            if (startServer != null) {
                startServer();
            }
        }

        public override void OnStopServer() {
            isServer = false;

            if (stopServer != null) {
                stopServer();
            }
        }

        public override void OnStartClient(NetworkClient client) {
            base.OnStartClient(client);

            if (startClient != null) {
                startClient(client);
            }
        }

        public override void OnStopClient() {
            base.OnStopClient();

            if (stopClient != null) {
                stopClient();
            }
        }

        public override void OnServerConnect(NetworkConnection conn) {
            base.OnServerConnect(conn);

            if (serverConnect != null) {
                serverConnect(conn);
            }
        }

        public override void OnServerDisconnect(NetworkConnection conn) {
            base.OnServerDisconnect(conn);

            // Removing the entry here stops a reused connection id from inheriting admin rights.
            if (admins.ContainsKey(conn.connectionId)) {
                admins.Remove(conn.connectionId);
            }

            if (serverDisconnect != null) {
                serverDisconnect(conn);
            }
        }

        public override void OnClientConnect(NetworkConnection conn) {
            base.OnClientConnect(conn);

            conn.RegisterHandler(RalbeNixMessageType.AdminReply, OnClientReceivedAdminReply);
            clientConn = conn;
            isClient = true;

            // When this process is also the server, its own local client becomes admin at once,
            // keyed by the client-side connection's id.
            if (isServer) {
                admins[conn.connectionId] = conn;
                isClientAdmin = true;
            }

            if (clientConnect != null) {
                clientConnect.Invoke(conn);
            }
        }

        public override void OnClientDisconnect(NetworkConnection conn) {
            base.OnClientDisconnect(conn);
            clientConn = null;
            isClient = false;
            isClientAdmin = false;

            if (clientDisconnect != null) {
                clientDisconnect(conn);
            }
        }

        /// <summary>
        /// Sends through the manager's NetworkClient, so a client must be running. The answer
        /// arrives later in OnClientReceivedAdminReply.
        /// </summary>
        public void RequestAdmin(string password) {
            AdminRequest req = new AdminRequest();
            req.password = password;

            client.Send(RalbeNixMessageType.AdminRequest, req);
        }

        void OnServerReceivedAdminRequest(NetworkMessage netMsg) {
            AdminRequest req = netMsg.ReadMessage<AdminRequest>();

            AdminReply reply = new AdminReply();
            reply.granted = false;

            // An empty adminPassword means no request is granted. A reply is sent whether or not
            // the password matched.
            if (!string.IsNullOrEmpty(adminPassword) && adminPassword == req.password) {
                reply.granted = true;
                admins[netMsg.conn.connectionId] = netMsg.conn;
            }

            netMsg.conn.Send(RalbeNixMessageType.AdminReply, reply);
        }

        void OnClientReceivedAdminReply(NetworkMessage netMsg) {
            AdminReply reply = netMsg.ReadMessage<AdminReply>();

            // A refused reply never clears isClientAdmin. Only a client disconnect resets it.
            if (reply.granted) {
                isClientAdmin = true;
            }
        }

        /// <summary>
        /// Returns true for any connection id in admins, whether it was added by a correct password
        /// or by hosting.
        /// </summary>
        public bool isAdmin(int connectionId) {
            return admins.ContainsKey(connectionId);
        }
    }
}
