/*
 * Copies the lap timing texts of the camera's target into three child labels: Update tracks which
 * RaceSystem.Timing to read, and FixedUpdate copies its current, last and best strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeNix.HUD {
	public class Timing : MonoBehaviour {
		private RaceSystem.Timing target;

		private Text current, last, best;

		private void Start ()
		{
			current = transform.Find("Current").GetComponent<Text>();
			last = transform.Find("Last").GetComponent<Text>();
			best = transform.Find("Best").GetComponent<Text>();
		}

		private void Update ()
		{
			// Get a target.
			if (CameraManager.instance != null) {
				if (target == null || !Object.ReferenceEquals(target.gameObject, CameraManager.instance.TargetObject)) {
					target = CameraManager.instance.TargetObject.GetComponent<RaceSystem.Timing>();
				}
			}
		}

		private void FixedUpdate ()
		{
			// Update timing graphic.
			if (current && last && best && target) {
				// The labels are checked as well as the target, since a child without a Text
				// component leaves its reference null.
				current.text = target.currentText;
				last.text = target.lastText;
				best.text = target.bestText;
			}
		}
	}
}
