using UnityEngine;
using System.Collections.Generic;

namespace RalbeNix
{
	//Used to manage a group of cameras in one spot
	public class TVCameraGroup : MonoBehaviour 
	{
		/// <summary>
		/// Filled once in Awake from direct children tagged "Camera".
		/// </summary>
		private List<GameObject> cameras = new List<GameObject>();
		public bool selected;
		public GameObject target;
		public GameObject currentCamera;

		void Awake()
		{
			//Find cameras in children
			for (int i = 0; i < transform.childCount; i++)
			{
				if(transform.GetChild(i).gameObject.tag == "Camera")
				{
					cameras.Add(transform.GetChild(i).gameObject);
				}
			}
		}
	
		// Update is called once per frame
		void Update () 
		{

		}

		//Used to set target for objects in camera group
		public void SetTarget(GameObject target)
		{
			Transform t = null;
			if(target)
			{
				t = target.transform;
			}
			foreach(GameObject camera in cameras)
			{
				// Every camera in the group must carry both LookatTarget and TargetFieldOfView. A
				// null target clears them.
				camera.GetComponent<UnityStandardAssets.Cameras.LookatTarget>().SetTarget(t);
				camera.GetComponent<UnityStandardAssets.Cameras.TargetFieldOfView>().SetTarget(t);
			}
			this.target = target;
		}


		public void EnableCamera(GameObject camera)
		{
			// Ignored while the group is not selected, so triggers at inactive spots do not take
			// the view.
			if(selected)
			{
				CameraManager.DisableCamera(currentCamera);
				CameraManager.EnableCamera(camera);
				Transform t = null;
				if(target)
				{
					t = target.transform;
				}
				UnityStandardAssets.Cameras.LookatTarget look = camera.GetComponent<UnityStandardAssets.Cameras.LookatTarget>();
				if(look)
				{
					look.SetTarget(t);
				}
				UnityStandardAssets.Cameras.TargetFieldOfView tfov = camera.GetComponent<UnityStandardAssets.Cameras.TargetFieldOfView>();
				if(tfov)
				{
					tfov.SetTarget(t);
				}

				currentCamera = camera;
			}
		}

		//'Select' this camera group and set proper things
		public void Select()
		{
			selected = true;
			if (cameras.Count > 0)
			{
				GameObject camera = cameras[0];

				// With a target, the camera nearest the boat wins. Without one, the first camera
				// is used.
				if(target)
				{
					float dist = Mathf.Infinity;
					Vector3 position = target.transform.position;
					foreach (GameObject cam in cameras) 
					{
						float curDist = Vector3.Distance(cam.transform.position, position);
						if (curDist < dist) 
						{
							camera = cam;
							dist = curDist;
						}
					}
				}

				EnableCamera(camera);
			}


		}

		//Deselect this camera group and set proper things
		public void Unselect()
		{
			selected = false;
			foreach(GameObject cam in cameras)
			{
				CameraManager.DisableCamera(cam);
			}
		}

		//Next camera in this group (used for multiple cameras in one spot)
		public void NextCamera()
		{
			// Advances from the current camera and wraps to the first. If no camera is current
			// yet, nothing happens.
			for(int c = 0; c < cameras.Count; c++)
			{
				if(currentCamera == cameras[c])
				{
					int newC = c+1;
					if(newC >= cameras.Count)
					{
						newC = 0;
					}
					EnableCamera(cameras[newC]);
					break;
				}
			}
		}
	}
}
