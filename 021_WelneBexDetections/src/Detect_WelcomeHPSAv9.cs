/*
 * Reports a detection that always succeeds: RunDetection builds a DetectionResult, logs start and
 * end markers in debug mode, and sets IsDetected to true without running any check or reading
 * guid.
 */
using IXVEVO.SupportAssistant.Engine.Detection;
using IXVEVO.SupportAssistant.Common;
using WelneBex.CommonLibrary;

namespace WelneBex.Detections
{
    class Detect_WelcomeHPSAv9 : DetectionFacade
    {
       bool LcCcOk;
       
        public DetectionResult RunDetection(string guid)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.DebugMessage("*************** Detections *********************** \r\n");
            }

            DetectionResult detectionResult = new DetectionResult();

            if (DebugLog.IsDebug)
            {
                DebugLog.DebugMessage("*************** End Detections *********************** \r\n");
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.DebugMessage("*** All Detections are good!!! *** \r\n");
            }
            detectionResult.IsDetected = true;
            return detectionResult;
        }
        /// <summary>
        /// Returns true only for language code "en" with user location exactly "US". Unlike the
        /// check in Detect_VirtualRepairCenter, it does not accept "CA".
        /// </summary>
        bool check_LC_CC()
        {
            string lc;
            string uloc;
            lc = NDCommonLibrary.getLangCode();
            uloc = NDCommonLibrary.GetUserLocation();
            if (lc=="en")
            {
                if (uloc=="US")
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
