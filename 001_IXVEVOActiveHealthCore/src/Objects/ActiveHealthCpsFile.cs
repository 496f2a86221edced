/*
 * Extends the CPS config file with a reader that maps a string property to ReleaseMode. The match
 * is exact and case-sensitive, and a missing or unrecognized value gives UNASSIGNED.
 */
using IXVEVO.ActiveHealth.Core.Enums;
using IXVEVO.Talsatro.TransferInterface.CpsConfig;


namespace IXVEVO.ActiveHealth.Core.Objects
{
    public class ActiveHealthCpsFile : CpsConfigFile
    {

        /// <summary>
        /// By default the file is loaded at construction.
        /// </summary>
        public ActiveHealthCpsFile(ICpsProperties props, bool load = true) : base(props, load)
        {
        }



        public ReleaseMode ReadReleaseModeConfig(string name)
        {
            switch(ReadStringProperty(name)){
                case "RELEASE_COMMIT":
                    return ReleaseMode.RELEASE_COMMIT;
				case "RELEASE_ROLLBACK":
					return ReleaseMode.RELEASE_ROLLBACK;
				case "PRERELEASE":
					return ReleaseMode.PRERELEASE;
				default:
					return ReleaseMode.UNASSIGNED;
				}
		}

    }
}
