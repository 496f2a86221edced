using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace BRIVAZA
{
    /// <summary>
    /// validate SN and PN
    /// </summary>
    internal static class Validation
    {

        /// <summary>
        /// Determines if serialNum has valid characters
        /// </summary>
        /// <param name="serialNum"></param>
        /// <returns></returns>
        internal static bool IsValidSN(string serialNum)
        {
            // if SN is null or empty return false
            if (string.IsNullOrEmpty(serialNum))
                return false;

            // used to identify SN which are 10-14 characters long only allow number chars, space char and comma char
            Regex rxSN = new Regex(@"^[a-zA-Z0-9\s,]{10,14}$");
            // Accepts 10 to 14 characters, each a letter, a digit, whitespace or a comma. Length
            // and character set are both checked by the single pattern.
            if (!rxSN.IsMatch(serialNum))
            {
                return false;
            }
            return true;
        }  



        /// <summary>
        /// PN has invalid characters for PPID builder
        /// valid PN 5 to 8 characters only allow number chars and space char. If we have ('#') then make sure PN has a valid format
        /// ex. #5DP, must be between 9 and 12 characters
        /// </summary>
        /// <param name="productNumber"></param>
        /// <returns></returns>
        internal static bool IsValidPN(string productNumber)
        {
            // if pn is null or empty return false
            if (string.IsNullOrEmpty(productNumber))
                return false;

            // pn is not valid
            bool isValid = false;
            try
            {
                //if SKU has # in the string, verify the length of the SKU (should be 9 or 12)
                if (productNumber.Contains("#"))
                {
                    // Escape Character for PN containing "#"
                    int pnLength = productNumber.IndexOf("#");
                    string pnPre = productNumber.Substring(0, pnLength);
                    Regex rxPN = new Regex(@"^[a-zA-Z0-9\s]{5,8}$"); // changing this so that we do NOT allow anything except a-z capital or not, number chars and space char
                    isValid = rxPN.IsMatch(pnPre);
                    if (isValid && (productNumber.Length < 9 || productNumber.Length > 12))
                        isValid = false;
                }
                else
                {
                    Regex rxPN = new Regex(@"^[a-zA-Z0-9\s]{5,8}$");
                    isValid = rxPN.IsMatch(productNumber);
                }
            }
            catch
            {
                isValid = false;
            }

            return isValid;
        }
    }
}
