/*
 * Carries a password string for an admin request; Serialize and Deserialize handle just that one
 * field.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class AdminRequest : MessageBase {
		public string password;

		public override void Serialize (NetworkWriter writer)
		{
			writer.Write(password);
		}

		public override void Deserialize (NetworkReader reader)
		{
			password = reader.ReadString();
		}
	}
}
