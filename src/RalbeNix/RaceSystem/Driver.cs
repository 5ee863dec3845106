/*
 * Tracks one racer's identity, lap times and standing, converts them to and from network messages,
 * and mirrors them in a row of the results UI. The row sits under a parent object, is named after
 * the connection id, and is only drawn when the constructor that takes that parent built it.
 * Timing updates either record one finished lap or replace the whole list, then recompute the best
 * lap and refresh the row. Totals and finishing read the session from RaceManager.instance, and
 * the best-lap speed reads CourseSettings.instance.length.
 */
using System.Collections.Generic;
using RalbeNix.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace RalbeNix.RaceSystem
{
    public class Driver
    {
        public int connectionId;
        public string name;
        public string team;
        /// <summary>
        /// Entry i holds the time of lap i + 1. The parameterless constructor leaves it null.
        /// </summary>
        public List<float> lapTimes;
        public int lap = 0;
        public float lapDistance = 0;
        public int bestLap = 0;
        public float bestLapTime = 0;
        public int lastLap = 0;
        public float lastLapTime = 0;
        public int position = 0;
        public bool isFinished = false;
        public bool isOnCourse;
        public float totalTime = 0;
        /// <summary>
        /// Row for this driver; the text fields below are its children, and they stay null without
        /// a UI parent, which makes UpdateResult do nothing.
        /// </summary>
        private Transform uiResult;
        private GameObject uiResults;
        private Text uiName;
        private Text uiTeam;
        private Text uiLaps;
        private Text uiBestLap;
        private Text uiPosition;

        public Driver()
        {
        }

        public Driver(PlayerMessage pm)
        {
            this.connectionId = pm.connectionId;
            this.name = pm.driverName;
            this.team = pm.team;
            this.lapTimes = new List<float>();
        }

        /// <summary>
        /// Reuses a row already named after this connection id, so rebuilding a driver does not
        /// duplicate the row.
        /// </summary>
        public Driver(GameObject uiResultParent, PlayerMessage pm)
        {
            this.connectionId = pm.connectionId;
            this.name = pm.driverName;
            this.team = pm.team;
            this.uiResults = uiResultParent;
            this.lapTimes = new List<float>();

            InitResult();
            UpdateResult();
        }

        /// <summary>
        /// Clears timing only; position and isOnCourse keep their values.
        /// </summary>
        public void Reset()
        {
            lapTimes = new List<float>();
            lap = 0;
            bestLap = 0;
            lastLap = 0;
            bestLapTime = 0;
            lastLapTime = 0;
            isFinished = false;
            totalTime = 0;
            UpdateResult();
        }

        public PlayerMessage ToPlayerMessage()
        {
            PlayerMessage pm = new PlayerMessage();
            pm.connectionId = this.connectionId;
            pm.driverName = this.name;
            pm.team = this.team;
            return pm;
        }

        public TimingMessage ToTimingMessage()
        {
            TimingMessage tm = new TimingMessage();
            tm.connectionId = this.connectionId;
            // Passes the list reference itself, so the message and this driver share one list.
            tm.lapTimes = this.lapTimes;
            return tm;
        }

        public TimingUpdateMessage ToTimingUpdateMessage()
        {
            TimingUpdateMessage tum = new TimingUpdateMessage();
            tum.connectionId = this.connectionId;
            tum.lap = this.lap;
            tum.lapTime = this.lastLapTime;
            tum.isFinished = this.isFinished;
            tum.totalTime = this.totalTime;
            tum.isOnCourse = this.isOnCourse;
            return tum;
        }

        public void UpdateTiming(TimingUpdateMessage timingUpdate)
        {
            // Applies the lap only when it is nonzero and beyond the number of stored times, so a
            // stale or repeated update does not rewrite a lap. Status fields are copied either
            // way.
            if (timingUpdate.lap != 0 && timingUpdate.lap > lapTimes.Count)
            {
                UpdateTiming(timingUpdate.lap, timingUpdate.lapTime);
            }
            this.isOnCourse = timingUpdate.isOnCourse;
            this.isFinished = timingUpdate.isFinished;
            this.totalTime = timingUpdate.totalTime;
        }

        /// <summary>
        /// lap is the lap now being run and lastLap the one just finished.
        /// </summary>
        public void UpdateTiming(int lap, float lapTime)
        {
            this.lap = lap;
            this.lastLap = lap - 1;
            // A time of zero or less only moves the lap counters and refreshes the row.
            if (lapTime > 0)
            {
                this.lastLapTime = lapTime;
                // Example: with two times stored, lap 4 gives lastLap 3, which is appended as the
                // third time; lap 3 gives lastLap 2, which replaces the second.
                if (this.lastLap <= lapTimes.Count)
                {
                    this.lapTimes[this.lastLap - 1] = lapTime;
                }
                else
                {
                    this.lapTimes.Add(lapTime);
                }
                // Free practice leaves totalTime untouched. Qualifying sums every stored lap, and
                // other sessions use the clock elapsed since the race start.
                float total = 0;
                if (RaceManager.instance.currentSession != SessionTypes.FreePractice)
                {
                    if (RaceManager.instance.currentSession == SessionTypes.Qualifying)
                    {
                        foreach (float lt in lapTimes)
                        {
                            total += lt;
                        }
                        this.totalTime = total;
                    }
                    else
                    {
                        this.totalTime = RaceManager.instance.time - Rules.instance.raceStartClock;
                    }

                    // With sessionLaps 5, starting lap 6 marks the driver finished.
                    if (this.lap > RaceManager.instance.sessionLaps)
                    {
                        this.isFinished = true;
                    }
                }

                UpdateBestLap();
            }
            UpdateResult();
        }

        public void UpdateTiming(List<float> times)
        {
            // Keeps the given list itself, not a copy. As after UpdateTiming(int, float), lastLap is
            // the number of laps done and lap the one being run.
            lapTimes = times;
            lap = lapTimes.Count;
            // An empty list leaves lap at 0 and lastLap as it was. Three times give lastLap 3 and
            // lap 4.
            if (lap > 0)
            {
                this.lastLap = lap;
                lastLapTime = lapTimes[lastLap - 1];
                lap++;
            }
            UpdateBestLap();
            UpdateResult();
        }

        /// <summary>
        /// Uses &lt;= so ties go to the later lap. Example: times 62, 60, 60 give bestLap 3. With
        /// no times, bestLap becomes 1 and bestLapTime is unchanged.
        /// </summary>
        private void UpdateBestLap()
        {
            int best = 0;
            for (int i = 0; i < lapTimes.Count; i++)
            {
                if (lapTimes[i] <= lapTimes[best])
                {
                    best = i;
                    bestLapTime = lapTimes[i];
                }
            }
            bestLap = best + 1;
        }

        private void InitResult()
        {
            // The row is looked up among the parent's direct children; if none matches, it is
            // created from the GUI/Result resource.
            uiResult = uiResults.transform.Find(connectionId.ToString());
            if (uiResult == null)
            {
                GameObject g = (GameObject)GameObject.Instantiate(Resources.Load("GUI/Result"), uiResults.transform);
                g.name = connectionId.ToString();
                uiResult = g.transform;
            }

            // The prefab has to contain children named Pos, Name, Team, Laps and Best with Text
            // components.
            uiPosition = uiResult.Find("Pos").GetComponent<Text>();
            uiName = uiResult.Find("Name").GetComponent<Text>();
            uiTeam = uiResult.Find("Team").GetComponent<Text>();
            uiLaps = uiResult.Find("Laps").GetComponent<Text>();
            uiBestLap = uiResult.Find("Best").GetComponent<Text>();
        }

        /// <summary>
        /// Positions are 1-based; sibling index position - 1 puts the rows in race order. The row
        /// is only touched when the position changes.
        /// </summary>
        public void UpdatePosition(int pos)
        {
            if (pos != position)
            {
                position = pos;
                uiResult.SetSiblingIndex(position - 1);
                UpdateResult();
            }
        }

        private void UpdateResult()
        {
            if (uiPosition && uiName && uiTeam && uiLaps && uiBestLap)
            {
                uiPosition.text = position.ToString();
                uiName.text = name;
                uiTeam.text = team;
                // Shows completed laps. The best-lap cell keeps a placeholder until one lap is
                // done, then shows the time and the speed over the course length.
                uiLaps.text = lastLap.ToString();
                if (lastLap == 0)
                {
                    uiBestLap.text = "**:**.***";
                }
                else
                {
                    uiBestLap.text = RaceManager.FormatLapTime(bestLapTime) + " - " + RaceManager.FormatLapSpeed(bestLapTime, CourseSettings.instance.length);
                }
            }
        }

        public void Destroy()
        {
            // Removes this driver's row, found by the connection id name under the results parent.
            Transform t = uiResults.transform.FindDeepChild(connectionId.ToString());
            GameObject.Destroy(t.gameObject);
        }
    }
}
