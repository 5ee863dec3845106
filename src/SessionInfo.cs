/*
 * Shows the current session's name and a status line from the race manager, refreshed each physics
 * step once Start has found both labels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using RalbeNix.RaceSystem;

public class SessionInfo : MonoBehaviour {

    private Text sessionName;
    private Text sessionTime;

    // Use this for initialization
    void Start () {
        sessionName = transform.Find("SessionName").GetComponent<Text>();
        sessionTime = transform.Find("SessionTime").GetComponent<Text>();
    }
	
	void FixedUpdate () {
        sessionName.text = RaceManager.instance.currentSession.ToString();

        // Synchronizing takes priority over every session type, so no time is shown until it ends.
        if (RaceManager.instance.isSynchronizing)
        {
            sessionTime.text = "Synchronizing";
        }
        else if (RaceManager.instance.currentSession == SessionTypes.Race)
        {
            // Races show the start clock with completed laps over the session total; other
            // sessions show the formatted session time.
            sessionTime.text = RaceManager.FormatStartClock((float)RaceManager.instance.sessionTime) + " : " + RaceManager.instance.lapsComplete + " / " + RaceManager.instance.sessionLaps;
        }
        else
        {
            sessionTime.text = RaceManager.FormatTime((float)RaceManager.instance.sessionTime);
        }
	}
}
