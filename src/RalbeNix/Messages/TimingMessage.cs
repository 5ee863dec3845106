/*
 * Carries a connection id and a list of lap times, prefixed by their count.
 */
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

namespace RalbeNix.Messages {
	public class TimingMessage : MessageBase {
		public int connectionId;
		public List<float> lapTimes;

		public TimingMessage ()
		{
			lapTimes = new List<float>();
		}

		public override void Serialize (NetworkWriter writer)
		{
			writer.Write(connectionId);
			writer.Write(lapTimes.Count);
			foreach (float lap in lapTimes) {
				writer.Write(lap);
			}
		}

		public override void Deserialize (NetworkReader reader)
		{
			connectionId = reader.ReadInt32();
			int count = reader.ReadInt32();
			long remaining = (long)reader.Length - (long)reader.Position;
			// The count is checked against the bytes left before any read: four bytes per float,
			// so 12 bytes left allows at most 3 laps, and a negative or larger count throws.
			if (count < 0 || count > remaining / sizeof(float)) {
				throw new IndexOutOfRangeException("Lap count " + count + " exceeds message length.");
			}
			for (int i = 0; i < count; i++) {
				lapTimes.Add(reader.ReadSingle());
			}
		}
	}
}
