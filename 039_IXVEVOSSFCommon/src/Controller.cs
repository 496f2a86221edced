using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Web;

namespace IXVEVO.SSF.Common
{
	/// <summary>
	/// 	A class used for future implementations of controllers in the web service.
	/// 	The responsibilities of this class are to parse parameters from the input query string and store it in this.Param.
	/// 	Additionally, the Run() method must be implemented.
	/// </summary>
	/// <typeparam name="T">The parameter this controller object expects from a query string.</typeparam>
	public abstract class Controller<T> : ISoftwareController where T : class, new()
	{
		/// <summary>
		/// Param is created before any constructor body runs, so ParseParams can fill it from
		/// either constructor. Properties absent from the query keep the defaults that T's
		/// parameterless constructor gives them.
		/// </summary>
		protected readonly T Param = new T();
		public HttpListenerRequest Request { get; private set; }

		/// <summary>
		/// Maximum time expected between results being collected (e.g 2 seconds for software scanning)
		///  If an expected result does not appear, then we assume the scan has crashed and re-start it.
		/// </summary>
		protected TimeSpan MaxTimeBetweenResults = new TimeSpan(0, 0, 5, 0);

		/// <summary>
		/// The static constructor runs once per closed generic type. It puts the string-to-array
		/// and string-to-ProductInstance converters in place before ParseParams asks TypeDescriptor
		/// for them.
		/// </summary>
		static Controller()
		{
			Converters.Register<String[], StringToArrayConverter>();
			Converters.Register<ProductInstance[], StringToProductInstanceConverter>();
		}

		protected readonly ICache<ScanResult> Cache;

		/// <summary>
		/// 	Constructor for Controller.
		/// </summary>
		/// <param name = "queryString">A query string that is to be used when creating Param</param>
		/// <param name = "cache">ICache</param>
		/// <param name="request">Http Request object for input validation</param>
		protected Controller(string queryString, ICache<ScanResult> cache, HttpListenerRequest request)
		{
			// Cache is assigned before parsing so the object is complete apart from Request. This
			// overload sets Request last, so Request is still null while ParseParams runs.
			Cache = cache;
			ParseParams(queryString);
			Request = request;
		}

		/// <summary>
		/// 	Constructor of Controller that takes in a TimeSpan for expected maximum time between results. 
		/// </summary>
		/// <seealso cref="Controller{T}.MaxTimeBetweenResults">Controller.MaxTimeBetweenResults</seealso>
		/// <param name = "queryString">A query string that is to be used when creating Param</param>
		/// <param name = "cache">ICache</param>
		/// <param name="request">Http Request object for input validation</param>
		/// <param name = "maxTimeBetweenResults">Maximum time expected between results being collected</param>
		protected Controller(string queryString, ICache<ScanResult> cache, HttpListenerRequest request, TimeSpan maxTimeBetweenResults)
		{
			Request = request;
			MaxTimeBetweenResults = maxTimeBetweenResults;
			Cache = cache;
			ParseParams(queryString);
		}

		/// <summary>
		/// 	This method is required for this software controller to have a default action for the web service.
		/// </summary>
		/// <exception cref="HttpException">404 - Not Found</exception>
		public virtual object DefaultAction()
		{
			throw new HttpException(404, "No default action.");
		}

		/// <summary>
		/// 	Uses reflection to determine the Type of the passed Controller so that the appropiate Key is given.
		/// </summary>
		/// <returns>String containing the type of the controller that was called.</returns>
		public string Key
		{
			get
			{
				// The key joins the concrete type name and the subclass's parameter key. Two
				// controllers of one type with different parameters therefore get separate cache
				// entries.
				return GetType().FullName + GetKey();
			}
		}

		/// <summary>
		/// 	Gets the unique cache key because there may be a second instance of this controller running with a different parameter.
		/// </summary>
		/// <returns>Unique string to identify a unique set of parameters sent to the controller.</returns>
		protected abstract string GetKey();
	  
	  /// <summary>
    /// Runs the controller (synchronously). Call Results to get the actual results.
	  /// </summary>
	  public abstract void Run();


		#region cache helper methods

		/// <summary>
		/// 	Gets the results of the scans. May be in various states of completion.
		/// </summary>
		/// <returns>ScanResult Object</returns>
		public ScanResult Results()
		{
			// Progress runs from 0 to 99 while a scan is running. 100 or more means finished, and
			// -2 means no entry was found in the cache.
			var results = GetResults();
			if (results.Progress >= 0 && results.Progress < 100)
			{
				// ResultDate is compared against UtcNow, so callers of SetResults and ResetResults
				// are expected to pass UTC times. With the default five minutes, a 40% result last
				// written six minutes ago is treated as a crashed scan.
				var age = DateTime.UtcNow.Subtract(results.ResultDate);
				if (age > MaxTimeBetweenResults)
				{
					// starting to assume scanning bullet is biting on the dirt.
					SetResults(100, DateTime.UtcNow, new
															 {
																 ErrorMessage =
																	 "Age of result exceeded the allowable age implying that the scan crashed. Please try scanning again."
															 });
					// The call repeats so the caller receives the forced 100% error entry. Because
					// progress is now 100, the next call does not enter this branch again.
					results = Results();
				}
			}
			return results;
		}

		/// <summary>
		/// 	Retrieves the results from the results cache.
		/// </summary>
		/// <returns>Scan Result</returns>
		private ScanResult GetResults()
		{
			ScanResult cachedScanResult;
			if (Cache.TryGetValue(Key, out cachedScanResult) == CacheValueStatus.Valid)
			{
				return cachedScanResult;
			}
		  DebugLog.LogDebugMessage(string.Format("Failed to get Results() for class {0}. Perhaps a scan hasn't been called yet?",GetType().FullName), DebugLog.IndentType.None);
			// This placeholder is not stored in the cache. Progress -2 falls outside the 0-99
			// range, so Results does not age it out, and IsScanInProgress reports false for it.
			return new ScanResult{ResultDate = new DateTime(1970,1,1), Progress = -2, Result = null};
		}

		/// <summary>
		/// 	Resets the results to zero progress.
		/// 	Should be called by Run() when a scan is started.
		/// 	May be called before results are aggregated.
		/// </summary>
		/// <param name = "newDate">New date to set for new results.</param>
		/// <param name = "newResults">The current object that is being returned as the scan completes. New result</param>
		protected void ResetResults(DateTime newDate, object newResults)
		{
			// A reset writes through TrySetValue, not the increasing variant, so progress can drop
			// back to 0 when a new scan starts.
			var results = new ScanResult{ResultDate = newDate, Progress = 0, Result = newResults};

			DebugLog.LogDebugMessage(string.Format("Attempting to reset results for class {0}: Progress=0, New Date = {1}, New Result={2}"
																			, GetType().FullName, newDate, newResults), DebugLog.IndentType.None);
			// The cache reports a missing key rather than creating it, so a KeyNotFound result is
			// followed by an explicit Add.
			switch (Cache.TrySetValue(Key, results))
			{
				case CacheValueStatus.Valid:
					//Good.
					break;
				case CacheValueStatus.KeyNotFound:
					//No big deal. Only attempted to add it because we don't care about the existing results.
					DebugLog.LogDebugMessage(string.Format("Failed to set existing results for class {0}: Progress=0, New Date={1}, New Result={2}.\n Adding new entry to the cache instead"
																					, GetType().FullName, newDate, newResults), DebugLog.IndentType.None);
					Cache.Add(Key, results, DateTime.UtcNow);
					break;
				default:
					Debug.Assert(false);
					break;
			}
		}

		/// <summary>
		/// 	This sets results, and ensures the progress component of the result is ever increasing.
		/// </summary>
		/// <param name = "newProgress">New progress the scan result is at.</param>
		/// <param name = "newDate">New date of the result.</param>
		/// <param name = "newResults">Object that represents the new progress the scan has made.</param>
		protected void SetResults(int newProgress, DateTime newDate, object newResults)
		{
			var results = new ScanResult{ResultDate = newDate, Progress = newProgress, Result = newResults};
			
      DebugLog.LogDebugMessage(string.Format("Attempting to set results for class {0}: Progress={1}, New Date = {2}, New Result={3}",
				  new object[] { GetType().FullName, newProgress, newDate, newResults }), DebugLog.IndentType.None);

			// The increasing variant refuses any update whose progress is lower than the stored
			// one. Late partial results therefore cannot overwrite a finished result.
			switch (Cache.TrySetValueIncreasing(Key, results))
			{
				case CacheValueStatus.Valid:
					//Good.
					break;
				case CacheValueStatus.KeyNotFound:
					//No big deal. Only attempted to add it because we don't care about the existing results.
					DebugLog.LogDebugMessage(string.Format("Failed to set existing results for class {0}: Progress={1}, New Date={2}, New Result={3}.\n Adding new entry to the cache instead",
						new object[] { GetType().FullName, newProgress, newDate, newResults }), DebugLog.IndentType.None);
					Cache.Add(Key, results, DateTime.UtcNow);
					break;
				// The rejected value is dropped on purpose. For example, a 60% update that arrives
				// after 100% was stored leaves the 100% entry in place.
				case CacheValueStatus.ValueDecreased:
					//No big deal. Only attempted to set it to 100% because that is the final result.
					DebugLog.LogDebugMessage(string.Format("Failed to set existing results for class {0}: Progress={1}, New Date={2}, New Result={3}.\n Attempted to set a lower progress",
						new object[] { GetType().FullName, newProgress, newDate, newResults }), DebugLog.IndentType.None);
					break;
				default:
					Debug.Assert(false);
					break;
			}
		}

		/// <summary>
		/// 	Determines if a scan is in progress. 
		/// </summary>
		/// <returns>True if a scan for this results object is in progress, false of not.</returns>
		protected bool IsScanInProgress()
		{
			ScanResult result;
			// The status returned here is ignored. A missing entry leaves result null, and the
			// method then returns false.
			Cache.TryGetValue(Key, out result);

			if (result != null)
			{
				return result.Progress < 100 && 0 <= result.Progress;
			}
			return false;
		}


		#endregion

		/// <summary>
		/// 	Populates a Param object with values by parsing a query string.
		/// </summary>
		/// <param name = "queryString"> actually the query portion of a URI (i.e. after the "?"). Internally it uses
		/// HttpUtility.ParseQueryString() to process this.
		/// 
		/// this is funky because the & and = only have special meaning at the "right level". The use of filenames
		/// in paths complicates this since filenames may have & or = characters. As an example, the pit plugin
		/// uses & and = in URIs. So if the & and = aren't caught by the first conversion to NameValueCollection then
		/// ParseParams won't find them.
		/// </param>
		private void ParseParams(string queryString)
		{
			// Query values are URL-decoded, and property names are matched case-sensitively
			// against the query keys. If a key appears more than once, Get joins its values with
			// commas, and the array converters then split them apart.
			var collection = HttpUtility.ParseQueryString(queryString);
			foreach (PropertyInfo property in typeof (T).GetProperties())
			{
				var key = collection.Get(property.Name);
				bool optional =
					property.GetCustomAttributes(typeof (OptionalParameterAttribute), false)
						.Length == 0
						? false
						: true;
				if (key != null)
				{
					var typeConverter = TypeDescriptor.GetConverter(property.PropertyType);
					// A property whose type has no string converter is skipped and keeps its
					// default value.
					if (!typeConverter.CanConvertFrom(typeof (string)))
					{
						if (DebugLog.IsDebug)
						{
              DebugLog.LogDebugMessage(string.Format("Unable to convert '{0}' to {1}", key, property.PropertyType), DebugLog.IndentType.None);
						}

						continue;
					}

					// This uses invariant culture, so numbers and dates parse the same way
					// whatever the machine's locale is. A value that cannot be converted throws
					// out of the constructor.
					object value = typeConverter.ConvertFromInvariantString(key);
					property.SetValue(Param, value, null);
				}
				else if (!optional)
				{
          if (DebugLog.IsDebug) DebugLog.LogDebugMessage(string.Format("Missing parameter '{0}' in query string.", property.Name), DebugLog.IndentType.None);
				}
			}
		}
	}
}
