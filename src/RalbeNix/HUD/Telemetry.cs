/*
 * Shows the rpm and speed of the boat the camera follows, rounded to whole numbers, so 87.6 mph
 * shows as 88 mph.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeNix.HUD {
	public class Telemetry : MonoBehaviour {
		private Hydroplane target;
		private Text speedometer, tachometer;

		private void Start ()
		{
			speedometer = transform.Find("Speedometer/Text").GetComponent<Text>();
			tachometer = transform.Find("Tachometer/Text").GetComponent<Text>();
		}

		private void Update ()
		{
			// Assign a target.
			if (CameraManager.instance != null) {
				// The Hydroplane is fetched again only when the camera target changes; if that
				// object has none, target stays null and FixedUpdate writes nothing.
				if (target == null || !Object.ReferenceEquals(target.gameObject, CameraManager.instance.TargetObject)) {
					target = CameraManager.instance.TargetObject.GetComponent<Hydroplane>();
				}
			}	
		}

		private void FixedUpdate ()
		{
			// Update the telemetry.
			if (target) {
				tachometer.text = target.rpm.ToString("F0") + " rpm";
				speedometer.text = target.speed.ToString("F0") + " mph";
			}
		}
	}
}
