using System;
using System.Collections.Generic;

namespace IXVEVO.SUDFClient.ScanParams
{
    /// <summary>The OS codes that the update service knows this system by (win11, win10, win81, win7).</summary>
    internal class OSParamsCreator
    {
        public List<string> Creat()
        {
            Version version = Environment.OSVersion.Version;
            string code = version.Major >= 10 ? (version.Build >= 22000 ? "win11" : "win10") : version.Minor >= 3 ? "win81" : "win7";
            return new List<string> { code };
        }
    }
}
