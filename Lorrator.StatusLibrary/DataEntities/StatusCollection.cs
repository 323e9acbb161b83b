/*
 * Serializable batch of status results for one device, identified by the inherited DeviceID
 * fields, with its test interval.
 */
using System;
using System.Collections.Generic;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device results.
	/// </summary>
	[Serializable]
	public class StatusCollection : DeviceID
	{
		public static readonly int MaxResults = 100;

		public List<StatusResult> Results { get; set; }
		public int TestInterval { get; set; }
	}
}
