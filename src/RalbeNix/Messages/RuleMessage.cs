/*
 * Carries race rule settings: the two lengths go out as packed unsigned integers and the three
 * times as floats, read back in the same interleaved order.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	/// <summary>
	/// Synchronizes the races rules on the server.
	/// </summary>
	public class RuleMessage : MessageBase {
		public int raceLength;
		public float raceStartClock;
		public int qualifyingLength;
		public float qualifyingTime;
		public float practiceTime;

		public override void Serialize (NetworkWriter writer)
		{
			// Casting to uint lets a negative length survive, since the int cast in Deserialize
			// restores the same bits.
			writer.WritePackedUInt32((uint)raceLength);
			writer.Write(raceStartClock);
			writer.WritePackedUInt32((uint)qualifyingLength);
			writer.Write(qualifyingTime);
			writer.Write(practiceTime);
		}

		public override void Deserialize (NetworkReader reader)
		{
			raceLength = (int)reader.ReadPackedUInt32();
			raceStartClock = reader.ReadSingle();
			qualifyingLength = (int)reader.ReadPackedUInt32();
			qualifyingTime = reader.ReadSingle();
			practiceTime = reader.ReadSingle();
		}
	}
}
