using UnityEngine;
using UnityEngine.Networking;

namespace RalbeNix.Messages {
    /// <summary>
    /// Message types used by RalbeNix.
    /// </summary>
	public class RalbeNixMessageType {
		/// <summary>
		/// Player synchronization message. Used to update client playerManagers.
		/// </summary>
        public static short PlayerSync = 48;
        
        /// <summary>
        /// Boat synchronization message. Used to update boats in race.
        /// </summary>
        public static short BoatSync = 49;
        
        /// <summary>
        /// Timing syncronization message. Used to update timing during lobby phase.
        /// </summary>
		public static short TimingSync = 50;
        
        /// <summary>
        /// Timing syncronization message. Used to update time while in the race.
        /// </summary>
		public static short TimingUpdate = 51;
        
        /// <summary>
        /// Server time synchronization message. Used to sync timers while in lobby.
        /// </summary>
		public static short ServerTimeSync = 52;
        
        /// <summary>
        /// Message indicating a change of the current session.
        /// </summary>
		public static short SessionChange = 53;
        
        /// <summary>
        /// Message indicating an update within the current session.
        /// </summary>
		public static short SessionUpdate = 54;
        
        /// <summary>
        /// Message requesting Admin role on the server.
        /// </summary>
		public static short AdminRequest = 55;
        
        /// <summary>
        /// Message providing the reply value for an admin request.
        /// </summary>
		public static short AdminReply = 56;
        
        /// <summary>
        /// Message synchronizing the race rules on the server.
        /// </summary>
        public static short RuleSync = 57;
        
        /// <summary>
        /// Chat Message.
        /// </summary>
        public static short ChatMessage = 58;
    }
}
