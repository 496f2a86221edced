/*
 * Reads image details from values under an "Image" registry subkey and reports them as an
 * HPITImageDataClass when they differ from the last saved state. CollectNewDataClasses loads the
 * previous JSON state file and calls FetchNewValue, which fills defaults and then overrides them
 * from the registry. FetchNewValue parses dates through ParseDateTime and reads values through the
 * overridable ReadRegistryValue. A new state is both written and handed to the collector only when
 * it is not null and is new or unequal to the old one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Properties;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.HPITImage;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Agents.HPITImage
{
	public class HPITImageAgent : Agent
	{
		private static readonly log4net.ILog LOG =
			log4net.LogManager.GetLogger(typeof (HPITImageAgent));

		/// <summary>
		/// Day-first formats only, so a tag holding "3/10/2020 9:05:00" parses as 3 October; hour
		/// variants cover one- and two-digit hours in 24-hour and 12-hour form.
		/// </summary>
		protected static readonly string[] DATE_FORMATS_INSTALL_DATETIME =
		{
			"dd/MM/yyyy HH:mm:ss", "d/M/yyyy HH:mm:ss", "dd/MM/yyyy H:mm:ss", "d/M/yyyy H:mm:ss",
			"dd/MM/yyyy hh:mm:ss tt", "d/M/yyyy hh:mm:ss tt", "dd/MM/yyyy h:mm:ss tt", "d/M/yyyy h:mm:ss tt"
		};

		protected static readonly string[] DATE_FORMATS_RELEASE_DATE =
		{
			"yyyy-MM-dd", "yyyy-M-d"
		};

		/// <summary>
		/// Root hive for every ReadRegistryValue call; the subkey path is relative to it.
		/// </summary>
		private RegistryKey REGISTRY_ROOTKEY = Registry.LocalMachine;

		public override string Name
		{
			get { return "HPITImage"; }
		}

		public override Type DataClassType
		{
			get { return typeof (HPITImageDataClass); }
		}

		public override WindowsEventCodes DefaultErrorCode
		{
			get
			{
				return
					WindowsEventCodes.
						ERROR_WHILE_COLLECTING_DATACLASS_HPITIMAGE_AGENT;
			}
		}

		public override void CollectNewDataClasses(FileInfo agentStateFile,
			IDataClassCollector dataClassColector)
		{
			HPITImageDataClass oldDataClass = DataClassUtils.DeserializeFromJson<HPITImageDataClass>(agentStateFile);

			// Stays null if fetching throws, which skips both the state write and the collect
			// below.
			DataClass newDataClass = null;
			try
			{
				newDataClass = FetchNewValue();
			}
			catch (Exception fetchException)
			{
				string errorMessage = string.Format("Error fetching data in {0}: {1}", Name, fetchException);
				EventLogUtils.WriteEntryInEvents(errorMessage,
					System.Diagnostics.EventLogEntryType.Error,
					WindowsEventCodes.ERROR_WHILE_COLLECTING_DATACLASS_HPITIMAGE_AGENT);
				LOG.Error(errorMessage);
			}

			// Writing the state before collecting means an unchanged value on the next run is not
			// reported again.
			if (newDataClass != null && (oldDataClass == null || !oldDataClass.Equals(newDataClass)))
			{
				FileVersioning.Instance.AddJsonSerializable(agentStateFile, newDataClass);
				dataClassColector.Collect(this, newDataClass, true);
			}
		}

		private DataClass FetchNewValue()
		{
			string subKey = ActiveHealthConstants.VelvitoCalmelixRegistryPath + @"\Image";

			//default values
			var retDataClass = new HPITImageDataClass
			{
				DateTime = DateTime.Now,
				InstallTag = "non-HPITImage",
				InstallDateTime = null,
				ReleaseDate = null,
				ImageVersion = ReadRegistryValue("Version", subKey) ?? ""
			};
			
			// Without an install tag the result keeps "non-HPITImage" and null dates, and
			// ReleaseDate is never read.
			var installTag = ReadRegistryValue("InstallTag", subKey);
			if (installTag != null)
			{
				retDataClass.InstallTag = installTag;

				//check either 12-h and 24-h date time
				var regEx = new Regex(@"\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d{2}:\d{2}( [AaPp]\.? ?[Mm]\.?)?");
				try
				{
					Match match = regEx.Match(installTag);
					if (match.Success)
					{
						// The replace drops a space between the AM/PM letters, so "10/03/2020
						// 3:05:00 P. M." becomes "P.M.", then ParseDateTime strips dots to "PM"
						// and it matches "dd/MM/yyyy h:mm:ss tt". A failed parse is logged and
						// InstallDateTime stays null.
						retDataClass.InstallDateTime = ParseDateTime(Regex.Replace(match.Value, @"(?<=[AaPp]\.?) (?=[Mm])", ""), DATE_FORMATS_INSTALL_DATETIME);
					}
				}
				catch (Exception e)
				{
					var errorMessage = String.Format("DateTime not recognized in HPITImageAgent (installTag = {0}): {1}",
						installTag, e);
					EventLogUtils.WriteEntryInEvents(errorMessage, System.Diagnostics.EventLogEntryType.Error,
						WindowsEventCodes.ERROR_WHILE_COLLECTING_DATACLASS_HPITIMAGE_AGENT_TIMESTAMP_NOT_RECOGNIZED);
					LOG.Error(errorMessage);
				}

				// Declared outside the try so the error message can show the raw value that failed
				// to parse.
				string releaseDate = null;
				try
				{
					releaseDate = ReadRegistryValue("ReleaseDate", subKey);
					if (releaseDate != null)
					{
						retDataClass.ReleaseDate = ParseDateTime(releaseDate, DATE_FORMATS_RELEASE_DATE);
					}
				}
				catch (Exception e)
				{
					var errorMessage = String.Format("DateTime not recognized in HPITImageAgent (releaseDate = {0}): {1}",
						releaseDate, e);
					EventLogUtils.WriteEntryInEvents(errorMessage, System.Diagnostics.EventLogEntryType.Error,
						WindowsEventCodes.ERROR_WHILE_COLLECTING_DATACLASS_HPITIMAGE_AGENT_TIMESTAMP_NOT_RECOGNIZED);
					LOG.Error(errorMessage);
				}
			}
			return retDataClass;
		}

		//This facilitates the handling of non-English time values, that the native .NET 'DateTime.Parse' method cannot work with
		protected DateTime ParseDateTime(string dateTime, string[] dateFormats)
		{
			// Every dot is removed, not only those in AM/PM; the date formats here contain no
			// dots. Throws FormatException when no format matches, which callers catch.
			return DateTime.ParseExact(
				dateTime.Replace(".", ""), //needed for PM AM abbreviations in Spanish, for example 3 p. m.
				dateFormats,
				CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeLocal);
		}

		/// <summary>
		/// Virtual so a subclass can supply values from somewhere other than the registry.
		/// </summary>
		protected virtual string ReadRegistryValue(string keyName, string detectedSubkey)
		{
			return RegistryUtils.ReadValue(REGISTRY_ROOTKEY, detectedSubkey, keyName);
		}
	}
}
