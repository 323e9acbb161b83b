using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device  state, ie where the device is connected/disconnected and
	/// what type it is.
	/// </summary>
	[Serializable]
	public class DeviceState : DeviceID
	{
		/// <summary>
		/// Unusable is kept apart from Disconnected so either can be handled on its own.
		/// </summary>
		public enum ConnectionState
		{
			Connected, Disconnected, Unusable
		}
		public ConnectionState State { get; set; }
		public string DeviceType { get; set; }
	}
}
