using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using BelroRa.Water;
using UnityStandardAssets.CrossPlatformInput;
using RalbeNix.Messages;
using RalbeNix.ReplaySystem;

namespace RalbeNix
{
/// <summary>
/// A class containing all physics for the hydroplane. <para/>
/// The engine outputs a thrust onto the rigidbody at the propeller
/// while the propeller is underwater.
/// </summary>

#region Attributes
[RequireComponent(typeof(HydroEngine))]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody))]
#endregion
public class Hydroplane : NetworkBehaviour
{
	#region Variables
	// Water body that the boat will sit in
	public Water water;
	// Calculated bounds of the boat.
	public Vector3 bounds;
	// angle of the boat relative to the axis it is currently traveling on.
	public float rotAngle;
	// The transform of the rear of the boat underneath the hull.
	public Transform transomLiftTransform;
	// The lifting force exerted on the boat's hull
	public float hullLiftForce;
	// The drag force exerted on the boat's hull
	public float dragForce;
	// drag coefficient, roughly a measurement of how rough or smooth the hull is.
	// rougher is higher drag.
	public float dragCoefficient = 0.1f;
	// An instance of the hydro engine that we will be tuning (via scripting)
	public HydroEngine engine;
	// The rigidbody component
	private Rigidbody rb;

	public Transform _rudder;
	public Transform _propeller;
	public Transform _canard;

	AudioSource audioEngine, audioProp;
	public ParticleSystem backfire;

	private float _angleError;
	private float _distError;

	private Vector3 rudderAngle = new Vector3();
	private Vector3 canardAngle = new Vector3();

	private Vector3 prevVelocity = new Vector3(), prevAccel = new Vector3();
	private Vector3 prevAngularVelocity = new Vector3(), prevAngularAccel = new Vector3();

	private CameraManager cameraManager;

	// Speed (converted to MPH)
	public float speed;
	// RPM of the boat's engine
	public float rpm;

    // A reference to the client instance this instance is connected to.
    private NetworkClient _client;
    public RalbeNixMessage syncMessage;
    private double _simTime;
    private bool _receivedSync;

	// Last time we sent a sync message
	private float syncTime;

	// Paused state
	public bool paused;

	private Player player;

	#endregion

	public void Start()
	{
		syncMessage = new RalbeNixMessage();

		// Grab references to the correct Water Body that this little plane will skip over, 
		// as well as the hydroplane transform and its rb component
		water = GameObject.Find("Water").GetComponent<Water>();
		rb = GetComponent<Rigidbody>();
		engine = GetComponent<HydroEngine>();
		player = GetComponent<Player>();

		// Only connect player audio on client/local player
		if (isClient || (!isClient && !isLocalPlayer && !isServer))
		{
			// The object needs at least two AudioSource components: the first drives engine sound,
			// the second propeller sound.
			AudioSource[] sources = GetComponents<AudioSource>();
			audioEngine = sources[0];
			audioProp = sources[1];
		}

		// During a replay, any boat not parented under the replay manager's object is deactivated.
		if (ReplayManager.instance.IsPlaying)
		{
			if (ReplayManager.instance.gameObject != transform.parent.gameObject)
				gameObject.SetActive(false);
		}
	}

	public override void OnStartLocalPlayer()
	{
		cameraManager = CameraManager.instance;
		// On the local instance, set the target object accordingly
		cameraManager.SetTargetObject(gameObject);
		cameraManager.SetCamera(cameraManager.TargetCameras[0]);
	}

	public void SyncClient(RalbeNixMessage boatSync)
	{
		syncMessage = boatSync;
		_receivedSync = true;

		// Position and velocities are overwritten directly only on a server that is not also a
		// client.
		if (isServer)
		{
			if (!isServer || !isClient)
			{
				rb.position = syncMessage.position;
				rb.rotation = syncMessage.rotation;
				rb.velocity = syncMessage.velocity;
				rb.angularVelocity = syncMessage.angularVelocity;
			}
		}
	}

    void FixedUpdate() {
		if (isLocalPlayer) {

			float throttle = Mathf.Clamp(CrossPlatformInputManager.GetAxis("Throttle"), 0f, 1f);
			float rudder = CrossPlatformInputManager.GetAxis("Rudder");
			float canard = CrossPlatformInputManager.GetAxis("Canard");

			Simulate(throttle, rudder, canard);
		}
		else if (!isServer || (isServer && isClient))
		{
			if (paused)
				return;

			if (_receivedSync)
			{
				int latency = 0;
				if (!ReplayManager.instance.IsPlaying && NetworkManager.singleton != null)
				{
					latency = NetworkManager.singleton.client.GetRTT();
				}
				// Averages the sender's round trip time and ours, in milliseconds, then converts
				// to seconds: 80 and 120 give 0.1.
				_simTime = ((syncMessage.time + latency) / 2.0) / 1000.0;
				_receivedSync = false;
			}
			else
			{
				_simTime = Time.deltaTime;
			}

			// Extrapolates the last received state with v*t + ½*a*t² so it lines up with the
			// sender's current time.
			Vector3 posDelta = (syncMessage.velocity * (float) _simTime) + (0.5f * syncMessage.acceleration * (float) (_simTime * _simTime));
			Vector3 rotDelta = (syncMessage.angularVelocity * (float) _simTime) + (0.5f * syncMessage.angularAcceleration * (float) (_simTime * _simTime));

			syncMessage.rotation = syncMessage.rotation * Quaternion.Euler(rotDelta * Mathf.Rad2Deg);
			syncMessage.position += posDelta;

			_angleError = Mathf.Abs(Quaternion.Angle(rb.rotation, syncMessage.rotation));
			_distError = Mathf.Abs(Vector3.Distance(syncMessage.position, rb.position));

			// The blend rate grows with the position error relative to speed: 1 m off at 10 m/s
			// gives 0.2 per second.
			float offset = ((_distError / syncMessage.velocity.magnitude) * 2.0f);

			if (_distError > 0)
			{
				rb.position = Vector3.Lerp(rb.position, syncMessage.position, offset * Time.deltaTime);
				rb.velocity = Vector3.Lerp(rb.velocity, syncMessage.velocity, offset * Time.deltaTime);
			}
			if (_distError > 0)
			{
				_distError -= offset;
			}

			offset = (_angleError / syncMessage.angularVelocity.magnitude) * 2.0f;

			if (_angleError > 0)
			{
				rb.rotation = Quaternion.Lerp(rb.rotation, syncMessage.rotation, offset * Time.deltaTime);
				rb.angularVelocity = Vector3.Lerp(rb.angularVelocity, syncMessage.angularVelocity, offset * Time.deltaTime);
			}
			if (_angleError > 0)
			{
				_angleError -= offset;
			}

			Simulate(syncMessage.throttle, syncMessage.rudder, syncMessage.canard);
		}
		else
		{
			Simulate(syncMessage.throttle, syncMessage.rudder, syncMessage.canard);
		}

		// Update our pertinent data
		speed = rb.velocity.magnitude * 2.2369363f;
		rpm = engine.rpm;
	}

	private void Update()
	{
		if (isLocalPlayer)
		{
			if (Input.GetKeyDown(KeyCode.R))
			{
				Reset();
			}
		}
	}

	private void Simulate(float throttle, float rudder, float canard)
	{
		engine.throttle = throttle;

		// Determine speed in MPH
		float speed = rb.velocity.magnitude * 2.2369363f;

		// Water surface height under the propeller at the current time.
		float waterHeight = water.GetHeightAt(_propeller.position.x, _propeller.position.z, Time.time);

		// We only want to apply the force at position if the propeller is underwater
		if (_propeller.position.y - engine.propDiameter / 2 <= waterHeight)
		{
			// Applied only when the bottom of the propeller disc is at or below that surface.
			rb.AddForceAtPosition(-_propeller.forward * engine.outputForce, _propeller.position);
		}

		//// yaw rudder animations
		rudderAngle.y = rudder * -35f;
		// A rudder input of ±1 turns it ±35 degrees.
		_rudder.transform.localEulerAngles = rudderAngle;

		//// canard animations
		canardAngle.x = -5f + (canard * 10f);
		// A canard input from -1 to 1 maps to -15 to 5 degrees, with -5 at rest.
		_canard.transform.localEulerAngles = canardAngle;

		//// prop animations
		float newRotation = (engine.rpm * engine.gearRatio) * 0.1f * 360.0f / 60.0f * Time.deltaTime;
		// Degrees per frame: 6000 rpm at gear ratio 1 gives 600 * 6 = 3600 degrees per second.
		_propeller.transform.Rotate(0, 0, newRotation);

		// Calculate our current acceleration
		Vector3 accel = rb.velocity - prevVelocity;
		Vector3 angularAccel = rb.angularVelocity - prevAngularVelocity;

		if (audioEngine)
		{
			if (!audioEngine.isPlaying)
				audioEngine.Play();

			// Pitch runs from 0.3 at zero rpm to 1.5 at maxRPM.
			audioEngine.pitch = (engine.rpm * 1.2f) / engine.maxRPM + 0.3f;
		}

		if (audioProp)
		{
			if (!audioProp.isPlaying)
				audioProp.Play();
			// Volume reaches full at 60 mph.
			audioProp.volume = Mathf.Clamp(speed * 1f / 60f, 0f, 1f);
			// At 210 mph with no vertical change the pitch is 1.0.
			audioProp.pitch = ((speed + accel.y * 50f) * 0.70f) / 210.0f + 0.30f;
		}

		if (backfire)
		{
			if (Mathf.Abs(angularAccel.x + angularAccel.y) > 0.5f)
				backfire.Play();
		}


		// Divided by the step length to give per-second values for receivers' extrapolation.
		prevAccel = accel / Time.fixedDeltaTime;
		prevVelocity = rb.velocity;

		prevAngularAccel = angularAccel / Time.fixedDeltaTime;
		prevAngularVelocity = rb.angularVelocity;

		// Sends at most one update every 0.1 seconds.
		if (isLocalPlayer && NetworkClient.active && Time.time - syncTime > 0.1f)
		{
			syncMessage.position = rb.position;
			syncMessage.rotation = rb.rotation;
			syncMessage.velocity = rb.velocity;
			syncMessage.acceleration = prevAccel;
			syncMessage.angularVelocity = rb.angularVelocity;
			syncMessage.angularAcceleration = prevAngularAccel;
			syncMessage.throttle = engine.throttle;
			syncMessage.canard = canard;
			syncMessage.rudder = rudder;
			syncMessage.netId = netId;
			// Receivers average this round trip time with their own.
			syncMessage.time = NetworkManager.singleton.client.GetRTT();

			NetworkClient.allClients[0].SendByChannel(RalbeNixMessageType.BoatSync, syncMessage, Channels.DefaultUnreliable);
			syncTime = Time.time;
		}
	}

	public void Pause()
	{
		rb.isKinematic = true;
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
		audioEngine.enabled = false;
		audioProp.enabled = false;
		paused = true;
	}

	public void Resume()
	{
		rb.isKinematic = false;
		// Velocities come from the last sync message, because Pause zeroed the rigidbody's own.
		rb.velocity = syncMessage.velocity;
		rb.angularVelocity = syncMessage.angularVelocity;
		audioEngine.enabled = true;
		audioProp.enabled = true;
		paused = false;
	}

	private void Reset()
	{
		// Keeps the heading and clears pitch and roll.
		transform.rotation = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y, 0));
	}
}
}
