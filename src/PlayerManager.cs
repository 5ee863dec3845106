/*
 * Keeps a list of player objects and mirrors each add and remove to clients through client RPCs,
 * after first changing the caller's own list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerManager : NetworkBehaviour {
	public List<GameObject> playerList = new List<GameObject>();

	private void Start () {}

	private void Update () {
	}

	public void AddPlayer (GameObject player) {
		playerList.Add(player);
		RpcAddPlayer(player);
	}

	[ClientRpc]
	public void RpcAddPlayer (GameObject player) {
		// A host is its own client and has added the player already.
		if (!isServer) {
			playerList.Add(player);
		}
	}

	public void RemovePlayer (GameObject player) {
    playerList.Remove (player);
    RpcRemovePlayer (player);
	}

	[ClientRpc]
	public void RpcRemovePlayer (GameObject player) {
    // No host check here: on a host the first Remove has already run, and removing an absent item
    // leaves the list unchanged.
    playerList.Remove (player);
  }
}
