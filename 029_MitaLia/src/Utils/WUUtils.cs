using WUApiLib;

namespace MitaLia.Utils
{
    public static class WUUtils
    {
        /// <summary>Whether Windows Update waits for a restart to finish its installs.</summary>
        public static bool NeedReboot()
        {
            return new SystemInformation().RebootRequired;
        }
    }
}
