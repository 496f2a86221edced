using System;

namespace IXVEVO.SSF.Common
{
	/// <summary>
	/// Holds one cached snapshot of a scan: its progress, when it was last updated, and the result
	/// object.
	/// </summary>
	public class ScanResult
	{
		/// <summary>
		/// Gets the date of when the result was updated.
		/// </summary>
		/// <value>The result date.</value>
		public DateTime ResultDate { get; set; }

		/// <summary>
		/// 	Used to determine the amount of progress that has been completed by a scan. Does not necessarily need to be based on percentage.
		/// </summary>
		/// <value>The progress.</value>
		public int Progress { get; set; }

		/// <summary>
		/// 	The actual result which is used to progress bar in each controller with where the Controller looks at the
		/// 	cached portions of results and then sets them in Result.
		/// </summary>
		/// <value>The result.</value>
		public object Result { get; set; }
	}
}
