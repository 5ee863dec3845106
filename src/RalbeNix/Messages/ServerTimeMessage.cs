using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.Messages {
    /// <summary>
    /// Server time synchronization message.
    /// </summary>
	public class ServerTimeMessage : MessageBase {
        /// <summary>
		/// The time stamp.
		/// </summary>
		public float timeStamp;
		
		/// <summary>
		/// Serializes the time stamp.
		/// </summary>
		public override void Serialize (NetworkWriter writer)
		{	
			// A single float, so the stamp loses sub-millisecond precision once it grows large.
			writer.Write(timeStamp);
		}
		
		public override void Deserialize (NetworkReader reader)
		{

			timeStamp = reader.ReadSingle();			
		}
	}
}
