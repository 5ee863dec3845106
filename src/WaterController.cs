/*
 * Reports how far a point sits above the water surface; the surface height is taken as zero unless
 * isMoving is set, and `current` holds the most recently started instance.
 */
using UnityEngine;
using BelroRa.Water;

public class WaterController : MonoBehaviour 
{
	public static WaterController current;

	public bool isMoving;

	private Water water;

	private void Start()
	{
		current = this;

		water = GetComponent<Water>();
	}

	public float DistanceToWater(Vector3 position, float timeSinceStart)
	{
		float waterHeight = 0.0f;

		if(isMoving)
		{
			waterHeight = water.GetHeightAt(position.x, position.z, 0.0f, 1.0f, timeSinceStart);
		}

		// Positive means above the surface and negative means submerged; for example, y = 2 over a
		// surface height of 0.5 gives 1.5.
		float distanceToWater = position.y - waterHeight;
		return distanceToWater;
	}
}
