using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device status of the message queue service.
	/// </summary>
	[Serializable]
	public class MessageServiceStatus
	{
		/// <summary>
		/// Mirrors the client enum; keep the two in step when either changes.
		/// </summary>
		public enum MessageConnectionState
		{
			Unknown, Disconnected, Connected, OK, Offline, Faulty
		}

		public MessageConnectionState State { get; set; }
	}
}
