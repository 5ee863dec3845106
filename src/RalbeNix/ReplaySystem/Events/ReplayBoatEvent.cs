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

        public override void Serialize (NetworkWriter writer)
        {
            writer.Write(replayTime);
            writer.WritePackedUInt32(netId);
            writer.Write(throttle);
            writer.Write(rudder);
            writer.Write(canard);
            writer.Write(position);
            writer.Write(rotation);
            writer.Write(velocity);
            writer.Write(acceleration);
            writer.Write(angularVelocity);
            writer.Write(angularAcceleration);
            writer.WritePackedUInt32((uint)time);
        }

        public override void Deserialize (NetworkReader reader)
        {
            replayTime = reader.ReadSingle();
            netId = reader.ReadPackedUInt32();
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
