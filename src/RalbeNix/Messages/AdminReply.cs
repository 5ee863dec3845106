/*
 * Carries the answer to an admin request as a single boolean, written and read in the same
 * position.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class AdminReply : MessageBase {
		public bool granted;

		public override void Serialize (NetworkWriter writer)
		{
			writer.Write(granted);
		}

		public override void Deserialize (NetworkReader reader)
		{
			granted = reader.ReadBoolean();
		}
	}
}
