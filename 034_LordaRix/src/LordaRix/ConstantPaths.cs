using System;

namespace LordaRix
{
    /// <summary>
    /// Fixed folders under the machine-wide program data directory.
    /// </summary>
    class ConstantPaths
    {
        /// <summary>
        /// Get the program data path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string ProgramDataPath
        {
            get
            {
                return Common.ProgramDataPath() + @"\HP";
            }
        }

        /// <summary>
        /// Get the program data path for the Support framework.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string Fwork_PrgramData
        {
            get
            {
                return ProgramDataPath + @"\HP Support Framework";
            }
        }

        /// <summary>
        /// Get the devices program data path.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string Device_ProgramData
        {
            get
            {
                // Ends with a separator, so callers append file names directly.
                return Fwork_PrgramData + @"\Devices\";
            }
        }

       
    }
}
