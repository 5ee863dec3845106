/*
 * Switches the race HUD to suit the session type and fills it each frame from the shared race
 * manager. Race shows the clock and laps, Qualifying shows laps only, and any other session hides
 * both. Start must run first to find the child objects that Update writes to.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using RalbeNix.RaceSystem;

namespace RalbeNix.HUD
{
    public class Race : MonoBehaviour
    {
        private Text minSec;
        private Text millisec;
        private Text laps;
        private GameObject clock;
        private GameObject raceLaps;

        void Start()
        {
            // These child paths must exist under this object; if one is missing, Start throws.
            clock = transform.Find("Clock").gameObject;
            raceLaps = transform.Find("Laps").gameObject;
            minSec = transform.Find("Clock/MinSec").GetComponent<Text>();
            millisec = transform.Find("Clock/Milli").GetComponent<Text>();
            laps = transform.Find("Laps/Text").GetComponent<Text>();
        }
        void Update()
        {
            // Each branch also checks the current visibility, so SetActive is only called when the
            // state has to change.
            if (RaceManager.instance.currentSession == SessionTypes.Race && !clock.activeSelf)
            {
                clock.SetActive(true);
                raceLaps.SetActive(true);
            }
            else if (RaceManager.instance.currentSession == SessionTypes.Qualifying && (clock.activeSelf || !raceLaps.activeSelf))
            {
                clock.SetActive(false);
                raceLaps.SetActive(true);
            }
            else if (RaceManager.instance.currentSession != SessionTypes.Race && RaceManager.instance.currentSession != SessionTypes.Qualifying && (clock.activeSelf || raceLaps.activeSelf))
            {
                clock.SetActive(false);
                raceLaps.SetActive(false);
            }

            if (RaceManager.instance.currentSession == SessionTypes.Race)
            {
                // sessionTime is in seconds: 83.456 gives "1:23", and 456 ms / 10 gives 45
                // hundredths, shown as "45".
                TimeSpan startTime = TimeSpan.FromSeconds(RaceManager.instance.sessionTime);
                minSec.text = string.Format("{0:D1}:{1:D2}", startTime.Minutes, startTime.Seconds);
                millisec.text = string.Format("{0:D2}", startTime.Milliseconds/10);
            }

            if (RaceManager.instance.currentSession == SessionTypes.Race || RaceManager.instance.currentSession == SessionTypes.Qualifying)
            {
                laps.text = RaceManager.instance.localDriver.lap + "/" + RaceManager.instance.sessionLaps;
            }
        }

    }
}
