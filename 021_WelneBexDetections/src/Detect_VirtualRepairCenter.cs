/*
 * Decides whether a detection fires by combining a language-and-location check with a system-age
 * check. RunDetection runs check_LC_CC first, then calls NDSystemInfo.systemAgeDetection with a
 * 180-day threshold only if that check passed or the configuration is in test mode. It reports
 * detected only when both results are true. An exception in either step is caught and logged only
 * in debug mode, so the step's flag keeps its prior value. In test mode the result is forced to
 * true after all checks have run.
 */
using System;
using IXVEVO.SupportAssistant.Engine.Detection;
using IXVEVO.SupportAssistant.Common;
using WelneBex.CommonLibrary;

namespace WelneBex.Detections
{
    class Detect_VirtualRepairCenter : DetectionFacade
    {
        /// <summary>
        /// Read from NDCommonLibrary.IsConfigInTestMode at the start of each RunDetection call; it
        /// lets the age check run even when the language check fails, and it overrides the final
        /// result.
        /// </summary>
        bool testing;
        /// <summary>
        /// These flags are instance fields that RunDetection does not reset, so a check that throws
        /// or is skipped leaves the value from an earlier call on this instance, which is false on
        /// the first call.
        /// </summary>
        bool LcCcOk;
        bool systemAge;

        public DetectionResult RunDetection(string guid)
        {
            
            if (DebugLog.IsDebug)
            {
                DebugLog.DebugMessage("*************** Detections *********************** \r\n");
            }

            DetectionResult detectionResult = new DetectionResult();
            testing = NDCommonLibrary.IsConfigInTestMode();
                
//check lang code\User Location
            if (DebugLog.IsDebug)
            {
                DebugLog.DebugMessage("Starting *** Detect LanguageCode-CoutryCode ****");
            }
            try
            {
                LcCcOk = check_LC_CC();
                if (DebugLog.IsDebug)
                {
                    DebugLog.DebugMessage("LanguageCode-CoutryCode Detection : excepted a True, got " + LcCcOk + "\r\n");
                    
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                   
                    DebugLog.DebugMessage("An exception occurred while getting the LanguageCode-CoutryCode: " + e.Message + "\r\n");
                 }
            }
            
//System Age detection
            if (LcCcOk || testing)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.DebugMessage("Starting *** Detect System Age ****");
                }
                try
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.DebugMessage("Starting *** System Age Detection ****");
                    }
                    // The threshold passed to systemAgeDetection; the debug text reads the result
                    // as whether the system is older than this many days.
                    int supportDays = 180;
                    systemAge = NDSystemInfo.systemAgeDetection(supportDays);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.DebugMessage("is the systemAge greater than " + supportDays + " days - excepted a True, got " + systemAge);
                    }
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.DebugMessage("** An exception occurred while getting the systemAge " + e.Message + " \r\n");
                    }

                }


            }
            

            if (DebugLog.IsDebug)
            {
                DebugLog.DebugMessage("*************** End Detections *********************** \r\n");
            }
            // Both flags must be true, so an "en"/"US" machine whose age check returns false is
            // not detected.
            if (LcCcOk && systemAge)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.DebugMessage("*** All Detections are good!!! *** \r\n");
                }
                detectionResult.IsDetected = true;
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.DebugMessage("*** One of the Detections failed!!! *** \r\n");
                }
                detectionResult.IsDetected = false;
            }

			//For testing only
            if (testing)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.DebugMessage("Testing Mode is enabled!! return true as result!!!");
                }
                // Set last so it overrides the result above, even when both checks failed.
                detectionResult.IsDetected = true;
            }
            return detectionResult;
        }

        /// <summary>
        /// Returns true only when the language code is exactly "en" and the user location is
        /// exactly "US" or "CA". The comparisons are ordinal and case-sensitive, so "EN" or "us"
        /// fail, and "en" with "GB" falls through to the final false.
        /// </summary>
        bool check_LC_CC()
        {
            string lc;
            string uloc;
            lc = NDCommonLibrary.getLangCode();
            uloc = NDCommonLibrary.GetUserLocation();
            if (lc == "en")
            {
                if (uloc == "US" || (uloc == "CA") )
                {                    
                    return true;
                }

            }
            else
            {
                return false;
            }
            
            return false;
        }
    }

}
