/*
 * Carries one player's lap progress and race flags; the id and lap number go packed, the two times
 * as floats and the flags as booleans, read back in write order.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class TimingUpdateMessage : MessageBase {
		public int connectionId;
		public int lap;
		public float lapTime;
		public bool isFinished;
		public bool isOnCourse;
		public float totalTime;

		public override void Serialize (NetworkWriter writer)
		{
			writer.WritePackedUInt32((uint)connectionId);
			// A negative lap comes back unchanged through the uint and int casts.
			writer.WritePackedUInt32((uint)lap);
			writer.Write(lapTime);
			writer.Write(isFinished);
			writer.Write(isOnCourse);
			writer.Write(totalTime);
		}

		public override void Deserialize (NetworkReader reader)
		{
			connectionId = (int)reader.ReadPackedUInt32();
			lap = (int)reader.ReadPackedUInt32();
			lapTime = reader.ReadSingle();
			isFinished = reader.ReadBoolean();
			isOnCourse = reader.ReadBoolean();
			totalTime = reader.ReadSingle();
		}

	}
}
