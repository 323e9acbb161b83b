/*
 * Serializable record of one test reading, holding its number, type, time, grouping text, optional
 * humidity and temperature, and counts.
 */
using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device result.
	/// </summary>
	[Serializable]
	public class StatusResult
	{
		public int TestNumber { get; set; }
		public int Type { get; set; }
		public DateTime TestDateTime { get; set; }
		public string GroupByAssociatedInformation { get; set; }	//comment from csv file
		/// <summary>
		/// Nullable, so a result with no reading can be told apart from a reading of zero.
		/// </summary>
		public double? RH { get; set; }
		public double? Temperature { get; set; }
		public int[] Count { get; set; }
	}
}
