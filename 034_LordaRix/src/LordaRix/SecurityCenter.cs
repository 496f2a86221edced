/*
 * P/Invoke wrappers over the Windows Security Center API. They read the health of each security
 * provider, map the returned integer to a health enum and collect the results into a
 * name-to-health dictionary. The static fields gHandle and regHandler hold the state of a single
 * change-notification registration, so RegisterForWscChange must come before
 * UnRegisterForWscChange, and only one handler can be registered at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LordaRix
{
    public static class SecurityCenter
    {
        [Flags]
        public enum WSC_SECURITY_PROVIDER
        {
            /// <summary>
            /// Each provider is a single bit, and ALL is 127, the sum of the seven bits.
            /// </summary>
            WSC_SECURITY_PROVIDER_FIREWALL = 1,
            WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS = 2,
            WSC_SECURITY_PROVIDER_ANTIVIRUS = 4,
            WSC_SECURITY_PROVIDER_ANTISPYWARE = 8,
            WSC_SECURITY_PROVIDER_INTERNET_SETTINGS = 16,
            WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL = 32,
            WSC_SECURITY_PROVIDER_SERVICE = 64,
            WSC_SECURITY_PROVIDER_NONE = 0,
            WSC_SECURITY_PROVIDER_ALL = 127
        }

        [Flags]
        public enum WSC_SECURITY_PROVIDER_HEALTH
        {
            WSC_SECURITY_PROVIDER_HEALTH_GOOD = 0,
            WSC_SECURITY_PROVIDER_HEALTH_NOTMONITORED = 1,
            WSC_SECURITY_PROVIDER_HEALTH_POOR = 2,
            WSC_SECURITY_PROVIDER_HEALTH_SNOOZE = 3,
            WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN = 4

        }


        [DllImport("wscapi.dll")]
        public static extern int WscGetSecurityProviderHealth(int inValue,
            ref int outValue);
        [DllImport("wscapi.dll")]
        public static extern int WscUnRegisterChanges(IntPtr hRegistrationHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void WscChangedNotification(IntPtr param);

        [DllImport("wscapi.dll")]
        public static extern int WscRegisterForChanges(IntPtr Reserved,
            out IntPtr phCallbackRegistration,
            WscChangedNotification lpCallbackAddress,
            IntPtr pContext);

        public static WSC_SECURITY_PROVIDER_HEALTH GetSecurityProviderHealth(WSC_SECURITY_PROVIDER inputValue)
        {
            WSC_SECURITY_PROVIDER wscSpObject = inputValue;
            // The -1 sentinel matches no health value, so if the call leaves it unchanged the
            // method returns UNKNOWN. The API's return code is not checked.
            int resultVal = -1;

            WscGetSecurityProviderHealth((int)wscSpObject, ref resultVal);

            // Linear search over the defined values; for example, a result of 2 returns POOR.
            foreach (WSC_SECURITY_PROVIDER_HEALTH res in Enum.GetValues(typeof(WSC_SECURITY_PROVIDER_HEALTH)))
            {
                if ((int)res == resultVal)
                {
                    return res;
                }
            }

            return WSC_SECURITY_PROVIDER_HEALTH.WSC_SECURITY_PROVIDER_HEALTH_UNKNOWN;
        }

        /// <summary>
        /// Holds a reference to the delegate so the garbage collector keeps it alive while native
        /// code may still call it.
        /// </summary>
        private static GCHandle gHandle;
        /// <summary>
        /// Registration handle that the API returns and UnRegisterForWscChange later passes back.
        /// </summary>
        private static IntPtr regHandler;

        public static void RegisterForWscChange(ref WscChangedNotification handler)
        {
            // A second registration throws until UnRegisterForWscChange frees the handle.
            if (true == gHandle.IsAllocated)
            {
                throw new ApplicationException("Change handler already registered!");
            }

            gHandle = GCHandle.Alloc(handler);

            // The return code is ignored, so the delegate stays pinned in gHandle even if
            // registration fails.
            WscRegisterForChanges(IntPtr.Zero, out regHandler, handler,
                IntPtr.Zero);
        }



        public static void UnRegisterForWscChange()
        {
            // Does nothing if nothing was registered. Freeing the handle clears IsAllocated, which
            // allows a new registration.
            if (true == gHandle.IsAllocated)
            {
                WscUnRegisterChanges(regHandler);
                gHandle.Free();
            }
        }

        /// <summary>
        /// Writes the firewall health to Trace whenever a change is reported. Every exception is
        /// swallowed so none travels back through the native callback.
        /// </summary>
        public static void ScStatusChangedHandler(IntPtr param)
        {
            try
            {
                Trace.WriteLine(GetSecurityProviderHealth(WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_FIREWALL));
            }
            catch (Exception)
            {

            }
        }

        public static Dictionary<String, String> GetComputerStatus()
        {
            Dictionary<String, String> scStatus = new Dictionary<string, string>();

            // Skips NONE and ALL and queries each single-bit provider. Keys drop the common
            // prefix, so the result looks like FIREWALL mapped to
            // WSC_SECURITY_PROVIDER_HEALTH_GOOD, and every key is unique because each enum name is
            // distinct.
            foreach (WSC_SECURITY_PROVIDER wscObject in Enum.GetValues(typeof(WSC_SECURITY_PROVIDER)))
            {
                switch (wscObject)
                {
                    case WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_NONE:
                        continue;
                    case WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_ALL:
                        continue;
                    default:
                        WSC_SECURITY_PROVIDER_HEALTH retVal = GetSecurityProviderHealth(wscObject);
                        scStatus.Add(wscObject.ToString().Replace("WSC_SECURITY_PROVIDER_", ""), retVal.ToString());
                        break;
                }
            }

            return scStatus;
        }
    }

}
