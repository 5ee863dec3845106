/*
 * Each frame, sets the Button's interactable flag from RaceManager.instance: on in practice, on in
 * qualifying until the local driver finishes, and on in a race only while the session is Milling.
 */
using UnityEngine;
using UnityEngine.UI;

using RalbeNix.RaceSystem;

namespace RalbeNix
{
    public class DriveButton : MonoBehaviour
    {
        Button button;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        /// <summary>
        /// Update relies on this lookup, so the same GameObject needs a Button component.
        /// </summary>
        void OnEnable()
        {
            button = GetComponent<Button>();
        }

        // Update is called once per frame
        void Update()
        {
            // Any other session type leaves interactable at its last value.
            if (RaceManager.instance.currentSession == SessionTypes.Practice)
                button.interactable = true;
            else if (RaceManager.instance.currentSession == SessionTypes.Qualifying)
            {
                if (!RaceManager.instance.localDriver.isFinished)
                    button.interactable = true;
                else
                    button.interactable = false;
            }
            else if (RaceManager.instance.currentSession == SessionTypes.Race)
            {
                if (RaceManager.instance.sessionStatus == SessionStates.Milling)
                    button.interactable = true;
                else
                    button.interactable = false;
            }
        }
    }
}
