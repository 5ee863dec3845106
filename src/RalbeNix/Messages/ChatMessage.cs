/*
 * Carries one chat line with a connection id and a name; the id is sent as a packed unsigned
 * integer, and fields are read in write order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class ChatMessage : MessageBase {
		public int connectionId;
		public string name;
		public string message;

		public override void Serialize (NetworkWriter writer)
		{
			writer.WritePackedUInt32((uint)connectionId);
			writer.Write(name);
			writer.Write(message);
		}

		public override void Deserialize (NetworkReader reader)
		{
			connectionId = (int)reader.ReadPackedUInt32();
			name = reader.ReadString();
			message = reader.ReadString();
		}
	}
}
