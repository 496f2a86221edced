using System;
using System.Linq;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SSF.Common;

namespace BRIVAZA
{
    /// <summary>
    /// One warranty-service reply: its comma-separated message codes and its end date.
    /// </summary>
    class WarrantyData
    {
        private string _msgCodes = String.Empty;
   
  

     
      
        /// <summary>
        /// Comma-separated numeric codes. Empty or whitespace-only means success.
        /// </summary>
        public string MsgCodes //MessageStatusCode
        {
            get { return _msgCodes; }
            set { _msgCodes = value; }
        }

        public DateTime WarrantyEndDate { get; set; }

       
        public bool HasNoError
        {
            get
            {
                return (ESReplyState == WarrantyData.ESErrorType.Success);
              
            }
        }

        public enum ESErrorType
        {
           Success,   
            Recheck,    
            Severe 
        }

        /// <summary>
        /// Classifies the reply codes in order, and the first code that matches a listed value
        /// decides the result. For example "500,200" gives Recheck because 500 comes first.
        /// Non-numeric and unlisted codes are skipped, so a reply made only of those counts as
        /// Success.
        /// </summary>
        public ESErrorType ESReplyState
        {
            get
            {
                string str = MsgCodes.Trim();

                if (string.IsNullOrEmpty(str))
                    return ESErrorType.Success;

                int[] severeTypes = { 
                    200, 
                    201,
                    301, 302, 305, 319,
                    401, 403, 404, 405, 
                    452, 453, 454, 455, 457, 459, 460, 
                    620, 621, 622, 623, 624, 625, 630,
                    631, 632, 633, 634, 635, 640, 641,
                    642, 643, 644, 645, 650, 651, 652,
                    653, 654, 655, 660, 661, 662, 663,
                    664, 665, 666, 670, 671, 672, 673,
                    682, 683 
                };

                int[] recheckTypes = { 
                    -1, 
                    1,
                    500, 501, 503, 504, 505
                };
                
                string[] messageCodes = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string item in messageCodes)
                {
                    foreach (int typeId in severeTypes)
                    {
                        // Convert.ToInt32 parses with the current culture while IsNumeric uses
                        // TryParse. The IsNumeric guard is what keeps this from throwing.
                        if (IsNumeric(item) && Convert.ToInt32(item) == typeId)
                        {
                            return ESErrorType.Severe;
                        }
                    }

                    foreach (int typeId in recheckTypes)
                    {
                        if (IsNumeric(item) && Convert.ToInt32(item) == typeId)
                        {
                            return ESErrorType.Recheck;
                        }
                    }
                }
                return ESErrorType.Success;
            }
        }

        internal bool IsNumeric(string input)
        {
            int test;
            return int.TryParse(input, out test);
        }

        /// <summary>
        /// Given a data object of the data recieved back from a full service tag call and a partial service
        /// tag call; will return true if the full Serial Number call is the one to use. The partial serial
        /// number call will be the one to use if the partial warranty return has a valid message code state 
        /// but the full service tag return has an error return message. When both are valid, the full
        /// call is used if its warranty end date is later.
        /// </summary>
        /// <param name="DataFull"></param>
        /// <param name="Data10"></param>
        /// <returns></returns>
        public static bool SelectFirst(WarrantyData DataFull, WarrantyData Data10)
        {


            // check if the returned partial SN state has HPES or not.           
            if(Data10.HasNoError && !DataFull.HasNoError)
                {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Full serial OS errors", DebugLog.IndentType.None);

                return false;
            }
            
            if (!Data10.HasNoError && DataFull.HasNoError)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Partial serial OS errors", DebugLog.IndentType.None);

                return true;
            }

            if (Data10.HasNoError && DataFull.HasNoError)
            {
                if (DataFull.WarrantyEndDate > Data10.WarrantyEndDate)
                    return true;
            }

            return false;
        }
    }
}
