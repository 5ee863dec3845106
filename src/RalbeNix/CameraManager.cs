/*
 * Decides which camera renders: either one onboard camera of the targeted boat or the cameras of
 * the selected TV camera group, with IsTVGroup choosing between them. Each frame Update picks the
 * boat set (live boats under the "Players" object, or replay copies under ReplayManager),
 * re-targets the first boat when the target is lost, routes key presses to the cycling methods,
 * and applies look-around to onboard cameras. Cameras are switched by toggling their Behaviour
 * components through EnableCamera and DisableCamera, which TVCameraGroup also uses. TV groups come
 * from this object's children in child order, and each boat's cameras from its "Cameras" child.
 */
using RalbeNix.ReplaySystem;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;


namespace RalbeNix
{
    //Used to manage the active camera and switching between player vs. TV cameras
    public class CameraManager : MonoBehaviour {
        /// <summary>
        /// Static handle set in Awake; if several managers exist, the last one to wake wins.
        /// </summary>
        public static CameraManager instance = null;

        /// <summary>
        /// Filled in Start from this object's children, and CurrentGroup indexes into it, so child
        /// order sets the PageUp/PageDown order.
        /// </summary>
        public List<TVCameraGroup> TVCameraGroups = new List<TVCameraGroup>();
        /// <summary>
        /// Onboard cameras of the current target, in child order of its "Cameras" object;
        /// PlayerCameraIndex indexes this list.
        /// </summary>
        public List<GameObject> TargetCameras;
        public GameObject TargetObject;
        public GameObject currentCamera;
        public float lookSpeed = 200f;
        public float lookAngle = 65f;
        /// <summary>
        /// Set while both look buttons are held, so the next frame with different input snaps
        /// straight to the new yaw instead of turning back through 180 degrees.
        /// </summary>
        private bool _rearLook = false;
        /// <summary>
        /// Index of the target boat among the children of currentPlayers.
        /// </summary>
        public int PlayerIndex = 0;
        public int PlayerCameraIndex = 0;
        public bool IsTVGroup = false;
        public int CurrentGroup = 0;

        private Quaternion _lookStartRotation = new Quaternion();
        private Coroutine _coLook;

        /// <summary>
        /// players holds the live boats and replayPlayers the replay copies; currentPlayers points
        /// at whichever set Update chose and is the set that targeting cycles through.
        /// </summary>
        private GameObject players;
        private GameObject replayPlayers;
        private GameObject currentPlayers;
        /// <summary>
        /// Replay state seen on the last switch, so a change in ReplayManager.instance.IsPlaying
        /// triggers a single switch of boat set.
        /// </summary>
        private bool replayPlaying = false;

        public void Awake ()
        {
            instance = this;
        }

        // Use this for initialization
        public void Start ()
        {
            lookSpeed = 200f;

            currentPlayers = players = GameObject.Find("Players");
            replayPlayers = ReplayManager.instance.gameObject;

            //Get all TV camera groups
            for (int i = 0; i < transform.childCount; i++)
            {
                TVCameraGroups.Add(transform.GetChild(i).gameObject.GetComponent<TVCameraGroup>());
            }
            // IsTVGroup starts false, so this enters TV mode on group 0 rather than advancing,
            // giving a view before any boat is targeted.
            NextTVGroup();
        }
	
        // Update is called once per frame
        void Update ()
        {
            // Retried each frame because the boats' parent may not exist yet at Start; skipped
            // during replay so that live boats are not picked up then.
            if(players == null && !ReplayManager.instance.IsPlaying)
            {
                players = GameObject.Find("Players");
                currentPlayers = players;
            }
            if(replayPlayers == null)
            {
                replayPlayers = ReplayManager.instance.gameObject;
            }
            if (ReplayManager.instance.IsPlaying)
            {
                // Switching sets clears the target so that the block below re-targets the first
                // boat of the new set.
                if(currentPlayers == null || ReplayManager.instance.IsPlaying != replayPlaying)
                {
                    currentPlayers = replayPlayers;
                    SetTargetObject(null);
                    replayPlaying = true;
                }
            }
            else if (!ReplayManager.instance.IsPlaying)
            {
                if(currentPlayers == null || ReplayManager.instance.IsPlaying != replayPlaying)
                {
                    currentPlayers = players;
                    SetTargetObject(null);
                    replayPlaying = false;
                }
            }
            if (TargetObject == null)
            {
                // With no target, fall back to the first boat; if there are none and nothing is
                // showing, select a TV group so that a camera renders.
                if (currentPlayers != null && currentPlayers.transform.childCount > 0)
                {
                    PlayerIndex = 0;
                    SetTargetObject(currentPlayers.transform.GetChild(0).gameObject);
                }
                else if (GetActiveCamera() == null)
                {
                    NextTVGroup();
                }
            }

            // The else-if chain handles at most one camera key per frame, checked in this order.
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                NextCamera();
            }
            else if (Input.GetKeyDown(KeyCode.Delete))
            {
                PrevCamera();
            }
            else if (Input.GetKeyDown(KeyCode.PageDown))
            {
                NextTVGroup();
            }
            else if (Input.GetKeyDown(KeyCode.PageUp))
            {
                PrevTVGroup();
            }
            else if(Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                NextTarget();
            }
            else if(Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                PrevTarget();
            }
            else if(Input.GetKeyDown(KeyCode.Home))
            {
                NextTVCamera();
            }

            // Look-around only applies to onboard cameras; TV cameras aim themselves at the
            // target.
            if (!IsTVGroup && currentCamera)
            {
                LookLeftRightBehind();
                
            }
        }

        /// <summary>
        /// Turns the onboard camera's local yaw: both look buttons give an instant rear view, one
        /// button turns toward minus or plus lookAngle, and no button returns to straight ahead.
        /// Only yaw changes; the x and z angles are kept.
        /// </summary>
        private void LookLeftRightBehind()
        {
            if(CrossPlatformInputManager.GetButton("LookLeft") && CrossPlatformInputManager.GetButton("LookRight"))
            {
                _rearLook = true;
                currentCamera.transform.localRotation = Quaternion.Euler(new Vector3(currentCamera.transform.localEulerAngles.x, 180f, currentCamera.transform.localEulerAngles.z));
            }
            else if(CrossPlatformInputManager.GetButton("LookLeft"))
            {
                if(_rearLook)
                {
                    currentCamera.transform.localRotation = Quaternion.Euler(new Vector3(currentCamera.transform.localEulerAngles.x, -lookAngle, currentCamera.transform.localEulerAngles.z));
                    _rearLook = false;
                }
                else if(currentCamera.transform.localEulerAngles.y > -lookAngle)
                {
                    // MoveTowardsAngle steps the shortest way around the circle, so the 0 to 360
                    // range of localEulerAngles is handled. At lookSpeed 200 and a 0.02 s frame
                    // the step is 4 degrees, so 65 degrees is reached in about 17 frames.
                    float newLookAngle = Mathf.MoveTowardsAngle(currentCamera.transform.localEulerAngles.y, -lookAngle, lookSpeed*Time.deltaTime);
                    currentCamera.transform.localRotation = Quaternion.Euler(currentCamera.transform.localEulerAngles.x, newLookAngle, currentCamera.transform.localEulerAngles.z);
                }
            }
            else if(CrossPlatformInputManager.GetButton("LookRight"))
            {
                if(_rearLook)
                {
                    currentCamera.transform.localRotation = Quaternion.Euler(new Vector3(currentCamera.transform.localEulerAngles.x, lookAngle, currentCamera.transform.localEulerAngles.z));
                    _rearLook = false;
                }
                else if(currentCamera.transform.localEulerAngles.y > -lookAngle)
                {
                    float newLookAngle = Mathf.MoveTowardsAngle(currentCamera.transform.localEulerAngles.y, lookAngle, lookSpeed*Time.deltaTime);
                    currentCamera.transform.localRotation = Quaternion.Euler(currentCamera.transform.localEulerAngles.x, newLookAngle, currentCamera.transform.localEulerAngles.z);
                }
            }
            else
            {
                if(_rearLook)
                {
                    currentCamera.transform.localRotation = Quaternion.Euler(new Vector3(currentCamera.transform.localEulerAngles.x, 0f, currentCamera.transform.localEulerAngles.z));
                    _rearLook = false;
                }
                // Within half a degree of forward, the yaw is snapped to exactly zero instead of
                // stepping further.
                if(currentCamera.transform.localEulerAngles.y > 0.5f || currentCamera.transform.localEulerAngles.y < -0.5f)
                {
                    float newLookAngle = Mathf.MoveTowardsAngle(currentCamera.transform.localEulerAngles.y, 0f, lookSpeed*Time.deltaTime);
                    currentCamera.transform.localRotation = Quaternion.Euler(currentCamera.transform.localEulerAngles.x, newLookAngle, currentCamera.transform.localEulerAngles.z);
                }
                else
                {
                    currentCamera.transform.localRotation = Quaternion.Euler(new Vector3(currentCamera.transform.localEulerAngles.x, 0f, currentCamera.transform.localEulerAngles.z));
                }
            }
        }

        //Allows you to manually set the 'Target' boat here
        public void SetTargetObject(GameObject target)
        {
            TargetObject = target;
            // The current TV group is re-aimed even when target is null, which clears its aim.
            TVCameraGroups[CurrentGroup].SetTarget(target);

            if (TargetObject != null)
            {
                //Find all camera objects related to target object
                var cc = TargetObject.transform.Find("Cameras");
                // A boat without a "Cameras" child only logs here; TargetObject and the TV group
                // are already updated, but TargetCameras keeps the previous boat's list.
                if (cc == null ) {
                    Debug.LogError("Boat requires camera object!");
                    return;
                }
                if( cc.childCount==0 ) {
                    Debug.LogError("Boat requires at least 1 camera!");
                }
                List<GameObject> cameras = new List<GameObject>();

                for (int i = 0; i < cc.childCount; i++)
                {
                    cameras.Add(cc.GetChild(i).gameObject);
                }
                // First onboard camera ever: use the boat's first camera and make sure the TV
                // group is deselected.
                if (!IsTVGroup && currentCamera==null)
                {
                    SetCamera(cameras[0]);
                    PlayerCameraIndex = 0;
                    IsTVGroup = false;
                    TVCameraGroups[CurrentGroup].Unselect();
                }
                else if(!IsTVGroup)
                {
                    // Switching boats keeps the same viewpoint by picking the new boat's camera
                    // with the same name as the current one, else its first camera.
                    for(int i = 0; i < cameras.Count; i++)
                    {
                        GameObject camera = cameras[i];
                        if (currentCamera.name == camera.name)
                        {
                            SetCamera(camera);
                            PlayerCameraIndex = i;
                            break;
                        }
                    }
                    // Detects the no-match case: a matched camera sits under cc, while an
                    // unmatched currentCamera still sits under the previous boat's cameras object.
                    if (currentCamera.transform.parent != cc)
                    {
                        SetCamera(cameras[0]);
                        PlayerCameraIndex = 0;
                    }
                }
                else
                {
                    // In TV mode the onboard camera stays off; the TV group was already re-aimed
                    // above.
                    DisableCamera(currentCamera);
                    IsTVGroup = true;
                }

                // Kept so that NextCamera and PrevCamera can cycle this boat's cameras and can
                // later return from TV mode to PlayerCameraIndex.
                TargetCameras = cameras;
            }
        }

        //Set camera to be the active camera and enable proper settings
        public void SetCamera(GameObject camera)
        {
            // Showing an onboard camera always leaves TV mode and turns off every camera of the
            // group.
            if(IsTVGroup)
            {
                TVCameraGroups[CurrentGroup].Unselect();
                IsTVGroup = false;
            }
            // Disabling before enabling means that when camera equals currentCamera, it ends up
            // enabled.
            DisableCamera(currentCamera);
            EnableCamera(camera);
            currentCamera = camera;
            _lookStartRotation = currentCamera.transform.localRotation;
        }

        /// <summary>
        /// Enables every Behaviour on the object, such as its Camera and any scripts, so a camera
        /// is switched without deactivating its GameObject; null is ignored. It is static so that
        /// TVCameraGroup can use it too.
        /// </summary>
        public static void EnableCamera(GameObject camera)
        {
            if (camera != null)
            {
                Behaviour[] behaviours = camera.GetComponents<Behaviour>();
                foreach (Behaviour behaviour in behaviours)
                {
                    behaviour.enabled = true;
                }
            }
        }

        /// <summary>
        /// Counterpart of EnableCamera: turns every Behaviour off, leaving the object and its
        /// transform active.
        /// </summary>
        public static void DisableCamera(GameObject camera)
        {
            if (camera != null)
            {
                Behaviour[] behaviours = camera.GetComponents<Behaviour>();
                foreach (Behaviour behaviour in behaviours)
                {
                    behaviour.enabled = false;
                }
            }
        }

        /// <summary>
        /// The first press from onboard view only enters TV mode on the group last used, re-aimed
        /// at the current target. Later presses advance and wrap; for example, with 3 groups, group
        /// 2 goes to 0.
        /// </summary>
        public void NextTVGroup()
        {
            if (!IsTVGroup)
            {
                IsTVGroup = true;
                DisableCamera(currentCamera);
                TVCameraGroups[CurrentGroup].SetTarget(TargetObject);
                TVCameraGroups[CurrentGroup].Select();
            }
            else
            {
                int oldGrp = CurrentGroup;
                if (CurrentGroup + 1 >= TVCameraGroups.Count)
                {
                    CurrentGroup = 0;
                }
                else
                {
                    CurrentGroup++;
                }
                // With a single group the index does not change, so the group is not reselected
                // and its current camera stays.
                if (CurrentGroup != oldGrp)
                {
                    TVCameraGroups[oldGrp].Unselect();
                    TVCameraGroups[CurrentGroup].Select();
                }
            }
        }

        /// <summary>
        /// Mirror of NextTVGroup stepping backwards; from group 0 it wraps to the last group.
        /// </summary>
        void PrevTVGroup()
        {
            if (!IsTVGroup)
            {
                IsTVGroup = true;
                DisableCamera(currentCamera);
                TVCameraGroups[CurrentGroup].SetTarget(TargetObject);
                TVCameraGroups[CurrentGroup].Select();
            }
            else
            {
                int oldGrp = CurrentGroup;
                if (CurrentGroup - 1 < 0)
                {
                    CurrentGroup = TVCameraGroups.Count - 1;
                }
                else
                {
                    CurrentGroup--;
                }
                if (CurrentGroup != oldGrp)
                {
                    TVCameraGroups[oldGrp].Unselect();
                    TVCameraGroups[CurrentGroup].Select();
                }
            }
        }

        /// <summary>
        /// Cycles cameras inside the selected group; ignored in onboard mode.
        /// </summary>
        void NextTVCamera()
        {
            if(IsTVGroup)
            {
                TVCameraGroups[CurrentGroup].NextCamera();
            }
        }

        /// <summary>
        /// From TV mode the first press returns to the last onboard camera without stepping.
        /// Otherwise the index steps back and wraps, so 0 goes to TargetCameras.Count - 1.
        /// </summary>
        void PrevCamera()
        {
            if (!IsTVGroup)
            {
                if (PlayerCameraIndex - 1 < 0)
                {
                    PlayerCameraIndex = TargetCameras.Count - 1;
                }
                else
                {
                    PlayerCameraIndex--;
                }
                SetCamera(TargetCameras[PlayerCameraIndex]);
            }
            else
            {
                IsTVGroup = false;
                TVCameraGroups[CurrentGroup].Unselect();
                SetCamera(TargetCameras[PlayerCameraIndex]);
            }
        }

        /// <summary>
        /// Forward counterpart of PrevCamera; with 3 cameras, index 2 wraps to 0.
        /// </summary>
        void NextCamera()
        {
            if (!IsTVGroup)
            {
                if (PlayerCameraIndex + 1 >= TargetCameras.Count)
                {
                    PlayerCameraIndex = 0;
                }
                else
                {
                    PlayerCameraIndex++;
                }
                SetCamera(TargetCameras[PlayerCameraIndex]);
            }
            else
            {
                IsTVGroup = false;
                TVCameraGroups[CurrentGroup].Unselect();
                SetCamera(TargetCameras[PlayerCameraIndex]);
            }
        }

        /// <summary>
        /// Steps the target backwards through currentPlayers' children, wrapping from 0 to the
        /// last, and does nothing when there are no boats. SetTargetObject keeps the current kind
        /// of view.
        /// </summary>
        void PrevTarget()
        {
            if (currentPlayers == null || currentPlayers.transform.childCount == 0)
            {
                return;
            }
            if (PlayerIndex - 1 < 0)
            {
                PlayerIndex = currentPlayers.transform.childCount - 1;
            }
            else
            {
                PlayerIndex--;
            }
            SetTargetObject(currentPlayers.transform.GetChild(PlayerIndex).gameObject);
        }

        /// <summary>
        /// Forward counterpart of PrevTarget; with 4 boats, PlayerIndex 3 wraps to 0.
        /// </summary>
        void NextTarget()
        {
            if (currentPlayers == null || currentPlayers.transform.childCount == 0)
            {
                return;
            }
            if (PlayerIndex + 1 >= currentPlayers.transform.childCount)
            {
                PlayerIndex = 0;
            }
            else
            {
                PlayerIndex++;
            }
            SetTargetObject(currentPlayers.transform.GetChild(PlayerIndex).gameObject);
        }

        //Returns current active camera
        public GameObject GetActiveCamera()
        {
            if (!IsTVGroup)
                return currentCamera;
            else
            {
                return TVCameraGroups[CurrentGroup].currentCamera;
            }
        }
    }
}
