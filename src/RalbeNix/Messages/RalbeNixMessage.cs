/*
 * Carries one boat's control inputs and physical state, tagged with its network id and an integer
 * time; the second constructor builds it from a recorded replay event. Serialize and Deserialize
 * use one fixed order with no field tags, so a change to either must be mirrored in the other.
 */
using UnityEngine;
using UnityEngine.Networking;
using RalbeNix.ReplaySystem.Events;

namespace RalbeNix.Messages {
	public class RalbeNixMessage : MessageBase {
		public NetworkInstanceId netId;
		public float throttle;
		public float rudder;
		public float canard;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 velocity;
		public Vector3 acceleration;
		public Vector3 angularVelocity;
		public Vector3 angularAcceleration;
		public int time;

		public RalbeNixMessage ()
		{
		}

		/// <summary>
		/// Copies every field of the replay event, wrapping its raw netId in a NetworkInstanceId.
		/// </summary>
		public RalbeNixMessage (ReplayBoatEvent rbe)
		{
			netId = new NetworkInstanceId(rbe.netId);
			throttle = rbe.throttle;
			rudder = rbe.rudder;
			canard = rbe.canard;
			position = rbe.position;
			rotation = rbe.rotation;
			velocity = rbe.velocity;
			acceleration = rbe.acceleration;
			angularVelocity = rbe.angularVelocity;
			angularAcceleration = rbe.angularAcceleration;
			time = rbe.time;
		}
		
		/// <summary>
		/// Serializes the ralbenix message.
		/// </summary>
		public override void Serialize (NetworkWriter writer)
		{
			writer.Write(netId);
			writer.Write(throttle);
			writer.Write(rudder);
			writer.Write(canard);
			writer.Write(position);
			writer.Write(rotation);
			writer.Write(velocity);
			writer.Write(acceleration);
			writer.Write(angularVelocity);
			writer.Write(angularAcceleration);
			// time goes out as a packed unsigned integer; the casts here and in Deserialize keep a
			// negative value intact across the round trip.
			writer.WritePackedUInt32((uint)time);
		}

		/// <summary>
		/// Deserializes the ralbenix message.
		/// </summary>
		public override void Deserialize (NetworkReader reader)
		{
			netId = reader.ReadNetworkId();
			throttle = reader.ReadSingle();
			rudder = reader.ReadSingle();
			canard = reader.ReadSingle();
			position = reader.ReadVector3();
			rotation = reader.ReadQuaternion();
			velocity = reader.ReadVector3();
			acceleration = reader.ReadVector3();
			angularVelocity = reader.ReadVector3();
			angularAcceleration = reader.ReadVector3();
			time = (int)reader.ReadPackedUInt32();
		}
	}
}
