/*
 * Returns one property of the first instance of a WMI class as a string, or throws
 * ArgumentException.
 */
using System;
using System.Management;

using IXVEVO.ActiveHealth.Commons.Objects;
using Microsoft.Win32;

using SystemInfo = IXVEVO.ActiveHealth.Commons.Objects.SystemInfo;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public class WmiUtils
    {

        public static string GetSingleWmiValue(string managementClassPath, string property)
        {
            using (var mc = new ManagementClass(managementClassPath))
            try
            {
                using (var mocs = mc.GetInstances())
                if (mocs.Count != 0)
                {
                    foreach (ManagementObject o in mocs)
                    {
                        try
                        {
                            // Only the first instance is read, because return leaves the loop. The
                            // inner ArgumentException, raised for a missing or null property, is
                            // caught by the outer empty catch, so every failure, including a
                            // missing class or no instances, reaches the final "Management path"
                            // exception instead.
                            return o.Properties[property].Value.ToString();
                        }
                        catch (Exception)
                        {
                            throw new ArgumentException(
                                String.Format("Property '{0}' not found in path '{1}'!", property, managementClassPath));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            throw new ArgumentException(
                String.Format("Management path '{0}' not found!", managementClassPath));
        }
    }
}
