using UnityEngine;

/// <summary>
/// The boat's engine and propeller: rpm follows the throttle, and the propeller's thrust grows with
/// the square of its turning speed.
/// </summary>
public class HydroEngine : MonoBehaviour
{
	// 0 to 1, set by the hydroplane each step.
	public float throttle;
	public float rpm;
	// Thrust of the propeller in newtons.
	public float outputForce;

	// Propeller diameter in metres.
	public float propDiameter = 0.4f;
	// Propeller turns per engine turn.
	public float gearRatio = 1f;
	public float maxRPM = 9000f;
	// How fast rpm follows the throttle, in rpm per second.
	public float rpmRate = 3000f;
	// Thrust coefficient of the propeller.
	public float thrustCoefficient = 0.05f;

	private const float waterDensity = 1025f;

	void FixedUpdate()
	{
		rpm = Mathf.MoveTowards(rpm, throttle * maxRPM, rpmRate * Time.deltaTime);

		// Propeller revolutions per second.
		float n = rpm * gearRatio / 60f;
		outputForce = thrustCoefficient * waterDensity * n * n * Mathf.Pow(propDiameter, 4f);
	}
}
