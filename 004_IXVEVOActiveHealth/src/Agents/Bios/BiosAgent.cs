/*
 * Gathers BIOS details from the Win32_BIOS WMI query, the baseboard version from WMI, and the CASL
 * version and post code error through CaslUtils, then packs them into a BiosDataClass.
 * CollectNewDataClasses compares that snapshot with the one stored in the agent state file. Only
 * when no stored snapshot exists, or the two differ, does it save the new one there and hand it to
 * the collector. The protected virtual getters let a subclass supply each source on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.ActiveHealth.Commons;
using IXVEVO.ActiveHealth.Commons.Interfaces;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Utils;
using IXVEVO.ActiveHealth.DataClasses.Bios;
using log4net;
using Microsoft.Win32;

namespace IXVEVO.ActiveHealth.Agents.Bios
{
	public class BiosAgent : Agent
	{
		public override string Name
		{
			get
			{
				return "Bios";
			}
		}

		public override Type DataClassType
		{
			get
			{
				return typeof(BiosDataClass);
			}
		}

		public override WindowsEventCodes DefaultErrorCode
		{
			get
			{
				return WindowsEventCodes.ERR_Agent_Bios_Generic;
			}
		}

		#region Class Variables
		private static readonly ILog LOG = LogManager.GetLogger(typeof(BiosAgent));

		private RegistryKey REGISTRY_ROOTKEY = Registry.LocalMachine;
		public const string REGISTRY_SUBKEY_CASL = @"Software\Policies\MellaDor\IXVEVO Common Access Service Library Plugins";
		#endregion

		/// <summary>
		/// Standard method needed to collect agent Data.
		/// </summary>
		/// <param name="agentStateFile"></param>
		/// <param name="dataClassColector"></param>
        public override void CollectNewDataClasses(FileInfo agentStateFile, IDataClassCollector dataClassColector)
        {
            AgentDataQuery wmiQueryResult;

            // A failed query ends the run with a warning event, so no snapshot is built, saved or
            // collected.
            try
            {
                wmiQueryResult = GetWmiQueryResult();
            }
            catch (Exception e)
            {
                string message = "Error while fetching values from WMI: " + e.Message;
                LOG.Warn(message, e);
                EventLogUtils.WriteEntryInEvents(message, EventLogEntryType.Warning, WindowsEventCodes.ERR_Agent_Bios_Wmi);
                return;
            }

            wmiQueryResult.MoveNext();

            string biosVersion = wmiQueryResult.ReadString("SMBIOSBIOSVersion");
            string smbiosVersion = null;
            // The SMBIOS version joins the major and minor numbers, so 2 and 7 give "2.7". Any
            // read failure yields "unknown" instead of aborting the run.
            try
            {
                smbiosVersion = wmiQueryResult.ReadString("SMBIOSMajorVersion") + "." + wmiQueryResult.ReadString("SMBIOSMinorVersion");
            }
            catch (Exception)
            {
                //WMI could be unistalled or broken.
                smbiosVersion = "unknown";
            }

            // Reading the post code also resets it in CASL, so this happens on every run, even
            // when the snapshot later turns out unchanged.
            byte[] postCodeError = GetPostCodeError();

            int? post = null;
            if (postCodeError != null)
            {
                // Packs the first four bytes big-endian into one int. The reset bytes
                // {0x01,0x00,0x00,0x00} become 0x01000000, which is formatted below as "0x1000000"
                // because the X format drops leading zeros.
                post = (postCodeError[0] << 24 | (postCodeError[1] << 16) | postCodeError[2] << 8 | postCodeError[3]);
            }

            BiosDataClass newState = new BiosDataClass()
            {
                Manufacturer = wmiQueryResult.ReadString("Manufacturer"),
                Version = biosVersion,
                BiosDate = wmiQueryResult.ReadManagementDateTime("ReleaseDate"),
                SMBiosVersion = smbiosVersion,
                ECFWVersion = GetEcfwVersion(),
                DateTime = DateTime.Now,
                CASLVersion = GetCaslVersion(),
                PostCodeError = (post == null) ? null : ("0x" + post.Value.ToString("X"))
            };

            // Equality ignores the DateTime stamp, so a fresh timestamp alone does not cause a new
            // save or send.
            BiosDataClass lastState = DataClassUtils.DeserializeFromJson<BiosDataClass>(agentStateFile);
            //compare them
            if (lastState == null || !newState.Equals(lastState))
            {
                // Dont send a copy - just the newState
                FileVersioning.Instance.AddJsonSerializable(agentStateFile, newState);
                dataClassColector.Collect(this, newState, true);
            }
        }

		protected virtual AgentDataQuery GetWmiQueryResult()
		{
			return new AgentDataQuery("SELECT * FROM Win32_BIOS");
		}

		protected virtual string GetCaslVersion()
		{
			if (!CaslUtils.CaslPresent)
			{
				return "Not Installed";
			}

			return CaslUtils.CaslVersion;
		}

		protected virtual byte[] GetPostCodeError()
		{
            // Stays null when CASL is absent or holds no value. Otherwise the read bytes are
            // returned and the stored value is overwritten with fixed reset bytes, so a later run
            // reads those bytes back.
            byte[] postCode = null;
            if (CaslUtils.CaslPresent)
            {
                postCode = CaslUtils.GetCaslValue<byte[]>("Diags.PostCodeError");

                // Grab raw post code and clear it
                if (postCode != null)
                {
                    CaslUtils.SetCaslValue<byte[]>("Diags.PostCodeError", new byte[] { 0x01, 0x00, 0x00, 0x00});
                }
            }
            
            return postCode;
		}

		protected virtual string GetEcfwVersion()
		{
			// Any WMI failure maps to null, which is stored as a missing ECFW version rather than
			// stopping collection.
			try
			{
                return WmiUtils.GetSingleWmiValue(@"root\cimv2:Win32_BaseBoard", "Version");
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
