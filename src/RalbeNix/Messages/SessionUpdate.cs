/*
 * Carries the session state as a plain int and the completed-lap count as a packed unsigned
 * integer; Deserialize reads them back in that order.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class SessionUpdate : MessageBase {
		public RaceSystem.SessionStates status;
		public int lapsComplete;

		public override void Serialize (NetworkWriter writer)
		{
			writer.Write((int)status);
			writer.WritePackedUInt32((uint)lapsComplete);
		}

		public override void Deserialize (NetworkReader reader)
		{
			status = (RaceSystem.SessionStates)reader.ReadInt32();
			lapsComplete = (int)reader.ReadPackedUInt32();
		}
	}
}
