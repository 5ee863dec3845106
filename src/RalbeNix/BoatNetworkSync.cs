/*
 * Relays boat state messages between networked peers and applies them to the matching Hydroplane.
 * The server handler forwards each BoatSync message on the unreliable channel to every connection
 * except the sender, then applies it to its own copy of the ship. Clients only apply what they
 * receive.
 */
using RalbeNix.Messages;
using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix {
    public class BoatNetworkSync : NetworkBehaviour {
        // Use this for initialization
        void Start() {
        }

        public override void OnStartClient() {
            // Registers only on the first entry of NetworkClient.allClients.
            NetworkClient.allClients[0].RegisterHandler(RalbeNixMessageType.BoatSync, OnClientReceiveBoatSync);
        }

        public override void OnStartServer() {
            NetworkServer.RegisterHandler(RalbeNixMessageType.BoatSync, OnServerReceivedBoatSync);
        }

        void OnServerReceivedBoatSync(NetworkMessage netMsg) {
            RalbeNixMessage syncMsg = netMsg.ReadMessage<RalbeNixMessage>();

            foreach (NetworkConnection connection in NetworkServer.connections) {
                if (connection != null && connection.connectionId != netMsg.conn.connectionId) {
                    connection.SendByChannel(RalbeNixMessageType.BoatSync, syncMsg, Channels.DefaultUnreliable);
                }
            }

            // On the server, a component owned by the local player does not apply the message
            // itself, but the relay above has already been sent.
            if (isLocalPlayer) {
                return;
            }

            GameObject ship = NetworkServer.FindLocalObject(syncMsg.netId);
            if (ship != null) {
                ship.GetComponent<Hydroplane>().SyncClient(syncMsg);
            }
        }

        void OnClientReceiveBoatSync(NetworkMessage netMsg) {
            RalbeNixMessage syncMsg = netMsg.ReadMessage<RalbeNixMessage>();

            GameObject ship = ClientScene.FindLocalObject(syncMsg.netId);
            if (ship != null) {
                ship.GetComponent<Hydroplane>().SyncClient(syncMsg);
            }
        }
    }
}
