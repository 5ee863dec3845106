using RalbeNix.Messages;
using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.ReplaySystem.Events {
    /// <summary>
    /// One boat's state at one moment of a replay; replayTime is the replay clock when it was
    /// recorded.
    /// </summary>
    public class ReplayBoatEvent : MessageBase {
        public float replayTime;
        public uint netId;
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

        /// <summary>
        /// The replay time, then the boat's state in the wire format of a boat sync message.
        /// </summary>
        public override void Serialize (NetworkWriter writer)
        {
            writer.Write(replayTime);
            new RalbeNixMessage(this).Serialize(writer);
        }

        public override void Deserialize (NetworkReader reader)
        {
            replayTime = reader.ReadSingle();
            RalbeNixMessage state = new RalbeNixMessage();
            state.Deserialize(reader);
            netId = state.netId.Value;
            throttle = state.throttle;
            rudder = state.rudder;
            canard = state.canard;
            position = state.position;
            rotation = state.rotation;
            velocity = state.velocity;
            acceleration = state.acceleration;
            angularVelocity = state.angularVelocity;
            angularAcceleration = state.angularAcceleration;
            time = state.time;
        }
    }
}
