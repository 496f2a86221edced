/*
 * Loads four fixed DLLs from the folder named in the application configuration's probing element
 * and serves them to the runtime through an AssemblyResolve handler. Load sets the current
 * directory, gets the folder from GetmPSDRAssembliesPath, loads each file keyed by simple name and
 * only then hooks the handler, so a failed load leaves no handler installed. Errors are logged
 * only when DebugLog.IsDebug is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

namespace ObvoFen.Models
{
    internal static class PSDRAssemblyLoader
    {
        internal static void Load()
        {
            try
            {
                List<string> assemblyNameList = new List<string>()
                {
                    "Logging.dll",
                    "Newtonsoft.Json.dll",
                    "PrintScanDoctor.dll",
                    "RpcClient.dll"
                };

                IDictionary<string, Assembly> psdrAssemblies = new Dictionary<string, Assembly>();

                // LoadFrom resolves a relative path against the current directory, so a relative
                // probing path, or the empty path returned when none is found, lands under
                // CommonUtils.AppPath.
                Directory.SetCurrentDirectory(CommonUtils.AppPath);

                var psdrAssembliesPath = GetmPSDRAssembliesPath();

                foreach (var assemblyName in assemblyNameList)
                {
                    var assembly = Assembly.LoadFrom(Path.Combine(psdrAssembliesPath, assemblyName));

                    // For example "Logging, Version=..., Culture=neutral, PublicKeyToken=..."
                    // becomes "Logging", which is the key the handler looks up; when two files
                    // share a simple name, the first one loaded wins.
                    var assemblyFullName = assembly.FullName.Substring(0, assembly.FullName.IndexOf(","));

                    if (psdrAssemblies != null && !psdrAssemblies.ContainsKey(assemblyFullName))
                    {
                        psdrAssemblies.Add(assemblyFullName, assembly);
                    }
                }

                // Matches on simple name alone, ignoring version; an unknown name returns null so
                // binding fails as usual.
                AppDomain.CurrentDomain.AssemblyResolve += (sender, resolveEventArgs) =>
                {
                    AssemblyName assemblyName = new AssemblyName(resolveEventArgs.Name);

                    psdrAssemblies.TryGetValue(assemblyName.Name, out Assembly assembly);

                    return assembly;
                };
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in PSDRAssemblyLoader.Load(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the first attribute of the first runtime/assemblyBinding/probing element, or an
        /// empty string when the file, the element or its attribute is missing or anything throws.
        /// </summary>
        private static string GetmPSDRAssembliesPath()
        {
            var assemblyPath = string.Empty;

            try
            {
                var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

                if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
                {
                    var configXmlRoot = XElement.Load(configFile);

                    if (configXmlRoot != null)
                    {
                        XNamespace ns = @"urn:schemas-microsoft-com:asm.v1";

                        var configProbingElements = configXmlRoot.Descendants(XName.Get("runtime"))
                                                                    .Descendants(ns + "assemblyBinding")
                                                                    .Descendants(ns + "probing");

                        if (configProbingElements != null && configProbingElements.Count() > 0)
                        {
                            assemblyPath = configProbingElements.FirstOrDefault()?.FirstAttribute.Value;

                            // For example "lib\psdr\\" and "lib\psdr" both become "lib\psdr\".
                            assemblyPath = assemblyPath.TrimEnd('\\') + "\\";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetmPSDRAssembliesPath(): " + ex.Message);
                }
            }

            return assemblyPath;
        }
    }
}
