using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device status of the message queue client.
	/// </summary>
	[Serializable]
	public class MessageClientStatus
	{
		/// <summary>
		/// Same values as the service enum but a different type, so the two must be converted
		/// rather than cast.
		/// </summary>
		public enum MessageConnectionState
		{
			Unknown, Disconnected, Connected, OK, Offline, Faulty
		}

		public MessageConnectionState State { get; set; }
	}
}
