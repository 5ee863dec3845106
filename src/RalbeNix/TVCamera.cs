/*
 * Trigger volume inside a TV camera group: when a "Hull"-tagged collider parented directly to the
 * group's target enters, the group switches to this volume's camera.
 */
using UnityEngine;

namespace RalbeNix
{
	public class TVCamera : MonoBehaviour 
	{
		public GameObject camera;
		private TVCameraGroup cameraGroup;

		void Start () 
		{
			cameraGroup = GetComponentInParent<TVCameraGroup>();
		}
		
		void Update () 
		{

		}

		void OnTriggerEnter(Collider other)
		{
			if(cameraGroup && cameraGroup.target && other.gameObject.tag == "Hull" && other.gameObject.transform.parent == cameraGroup.target.transform)
			{
				cameraGroup.EnableCamera(camera);
			}
		}
	}
}
