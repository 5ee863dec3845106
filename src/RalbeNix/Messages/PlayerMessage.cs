/*
 * Carries one player's identity and flags; Deserialize reads the five fields in the same order
 * Serialize writes them, since the stream has no field tags.
 */
using UnityEngine.Networking;

namespace RalbeNix.Messages {
	public class PlayerMessage : MessageBase {
		public int connectionId;
		public bool removed;
		public bool isLocalPlayer;
		public string driverName;
		public string team;

		public override void Serialize (NetworkWriter writer)
		{
			// The packed encoding uses fewer bytes for small ids.
			writer.WritePackedUInt32((uint)connectionId);
			writer.Write(removed);
			writer.Write(isLocalPlayer);
			writer.Write(driverName);
			writer.Write(team);
		}

		public override void Deserialize (NetworkReader reader)
		{
			connectionId = (int)reader.ReadPackedUInt32();
			removed = reader.ReadBoolean();
			isLocalPlayer = reader.ReadBoolean();
			driverName = reader.ReadString();
			team = reader.ReadString();
		}
	}
}
