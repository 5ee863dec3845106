using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix {
    /// <summary>
    /// Network player.
    /// </summary>
    public class Player : NetworkBehaviour {
        /// <summary>
        /// The network instance id of the parent game object of this player.
        /// </summary>
        [SyncVar] public NetworkInstanceId parentNetId;

        /// <summary>
        /// The ConnectionId of this player.
        /// </summary>
        [SyncVar] public int connectionId;

        /// <summary>
        /// Team directory.
        /// </summary>
        [SyncVar (hook = "OnSetTeam")] public string team;
        
        /// <summary>
        /// The drivers name.
        /// </summary>
        [SyncVar (hook = "OnSetDriverName")] public string driverName;

		/// <summary>
		/// On StartLocalPlayer, get the local player's team and driver name and call the commands to set these values.
		/// </summary>
        public override void OnStartLocalPlayer () {
            // Assumes a "GameManager" object with a TeamSelector is in the scene; otherwise this
            // throws.
            TeamSelector teamSelector = GameObject.Find ("GameManager").GetComponent<TeamSelector> ();
            // The choice is only applied through server commands; the SyncVars then carry it to
            // every client.
            CmdSetTeam (teamSelector.GetSelectedTeam ().directory);
            CmdSetDriverName (teamSelector.GetDriverName ());
        }

		/// <summary>
		/// Parents the network player to the parent object on start.
		/// </summary>
        public override void OnStartClient () {
            //Parent this object to its parent object.
            GameObject parent = ClientScene.FindLocalObject (parentNetId);
            // Throws if the parent object has not yet spawned on this client, so the parent must
            // be spawned first.
            transform.SetParent (parent.transform);
            // Naming by connection id lets objects be looked up by connection.
            name = connectionId.ToString ();

            // Hooks do not fire for the initial SyncVar state, so values already set are applied
            // here by hand.
            if (team != string.Empty) {
                OnSetTeam (team);
            }

            if (driverName != string.Empty) {
                OnSetDriverName (driverName);
            }
        }

		/// <summary>
		/// Parents the network player to the parent object on start.
		/// </summary>
		public override void OnStartServer () {
            //Parent this object to its parent object.
            GameObject parent = NetworkServer.FindLocalObject (parentNetId);
            // The server parents too, so both sides share the same hierarchy.
            transform.SetParent (parent.transform);
            name = connectionId.ToString ();
        }

        [Command]
        private void CmdSetTeam (string team) {
            // Setting the SyncVar on the server triggers the hook on clients.
            this.team = team;
        }

        private void OnSetTeam (string team) {
            // With a SyncVar hook the field is not set automatically, so the hook must assign it.
            this.team = team;
            TeamSelector.SelectTeam (this, team, gameObject);
        }

        [Command]
        private void CmdSetDriverName (string name) {
            driverName = name;
        }

        private void OnSetDriverName (string name) {
            driverName = name;
        }
    }
}
