/*
 * Serializable container that pairs a device's full details with its earlier results and the time
 * it disconnected.
 */
using System;
using System.Collections.Generic;

namespace Lorrator.StatusLibrary.DataEntities
{
	[Serializable]
	public class DeviceInformation
	{
		public FullDeviceInfo FullInfo { get; set; }
		public List<StatusResult> PreviousResults { get; set; }
		public DateTime? DisconnectedTime { get; set; }
	}
}
