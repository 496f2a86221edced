using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using System.Reflection.Emit;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    ///  Common Assembly Loader 
    ///  Load the external assembly by AssemblyList
    ///  if the operation failed, will ignore the exception 
    /// </summary>
    public static class CommonAssemblyLoader
    {
        public static void Initialize(IList<string> assemblyList)
        { 
            try
            {
                if (assemblyList != null && (assemblyList.Count >= 0))
                {
                    IDictionary<string, Assembly> hpsfAssemblies = new Dictionary<string, Assembly>();

                    //Get Hpsf Assemblies from the parent folder of the running application.
                    List<string> hpsfAssemblyPaths = new List<string>();
                    string[] allFiles = Directory.GetFiles(DORDALIOCommon.ParentPath);

                    foreach (string file in allFiles)
                    {
                        foreach (string assembly in assemblyList)
                        {
                            if (file.EndsWith(assembly))
                            {
                                hpsfAssemblyPaths.Add(file);
                                break;
                            }
                        }
                    }

                    foreach (string assemblypath in hpsfAssemblyPaths)
                    {
                        Assembly assembly = Assembly.LoadFrom(assemblypath);
                        hpsfAssemblies.Add(assembly.FullName.Substring(0, assembly.FullName.IndexOf(",")), assembly);
                    }

                    //Whenever we encounter assembly resolve event ,we will lookup these Hpsf assemblies for resolution.
                    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(delegate (Object sender, ResolveEventArgs resolveEventArgs)
                    {
                        AssemblyName assemblyName = new AssemblyName(resolveEventArgs.Name);
                        Assembly assembly;
                        hpsfAssemblies.TryGetValue(assemblyName.Name, out assembly);
                        return assembly;
                    });
                }
            }
            catch
            {
                //Do nothing..
                //Ignore the exception,because the failure of the operation is not crucial to any our other operations
            }      
        }
    }
}
