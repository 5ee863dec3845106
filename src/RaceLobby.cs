using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Behavior script for the RaceLobby object instantiated by the server in the lobby scene.
/// These objects are sustained from scene to scene so that the server sends responses even when 
/// the players aren't in the scene that drives the race.
/// </summary>
public class RaceLobby : NetworkBehaviour {
    // Use this for initialization
    private void Awake () {
        // Kept across scenes so the server keeps answering while players are in the race scene.
        DontDestroyOnLoad (gameObject);
        // Child 0 must be the camera; otherwise the wrong object is toggled.
        transform.GetChild (0).gameObject.SetActive (false); // The camera stays inactive until a client takes ownership.
    }

    public override void OnStartLocalPlayer () {
        transform.GetChild (0).gameObject.SetActive (true); // Activate the camera only after this client takes ownership.
    }

    private void Start () {}

	// Update is called once per frame
	void Update () {
	
	}
}
