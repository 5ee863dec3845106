/*
 * Carries the session type as a four-byte int; an int that matches no enum member still casts
 * without error.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class SessionChange : MessageBase {
		public RaceSystem.SessionTypes session;

		public override void Serialize (NetworkWriter writer)
		{
			writer.Write((int)session);
		}

		public override void Deserialize (NetworkReader reader)
		{
			session = (RaceSystem.SessionTypes)reader.ReadInt32();
		}
	}
}
