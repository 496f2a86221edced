/*
 * Maps enum values to the text in their Description attributes, falling back to the member name.
 * It also defines the warranty status values, whose descriptions are the lowercase words a caller
 * would compare or display.
 */
using System.ComponentModel;

namespace HPUIODataProvider
{
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// To get description values for enum
        /// </summary>
        /// <param name="enumValue">enum</param>
        /// <returns>description of enum</returns>
        public static string GetEnumDescription(this System.Enum enumValue)
        {
            // Reflection finds the field that has the value's name and reads its
            // DescriptionAttribute. The value must be a named member: for a number with no member,
            // ToString yields digits and no field is found.
            var stringValue = ((DescriptionAttribute[])
                              enumValue.GetType().GetField(enumValue.ToString())
                              .GetCustomAttributes(typeof(DescriptionAttribute), false));

            // Example: WarrantyStatusSupport.WarrantyStatusExpired gives "expired", and a member
            // without the attribute gives its own name.
            return stringValue.Length == 0 ?
                    enumValue.ToString() : stringValue[0].Description;
        }

        /// <summary>
        /// To list values for warrantySupportType enum 
        /// </summary>
        public enum WarrantyStatusSupport
        {
            /// <summary>
            /// To return warrantyStatus as Active
            /// </summary>
            [Description("active")]
            WarrantyStatusActive,
            /// <summary>
            /// To return warrantyStatus as Expired
            /// </summary>
            [Description("expired")]
            WarrantyStatusExpired,
            /// <summary>
            /// To return warrantyStatus as Void
            /// </summary>
            [Description("void")]
            WarrantyStatusVoid,
            /// <summary>
            /// To return warrantyStatus as Revoked
            /// </summary>
            [Description("revoked")]
            WarrantyStatusRevoked,
            /// <summary>
            /// To return warrantyStatus as Unknown
            /// </summary>
            [Description("unknown")]
            WarrantyStatusUnknown
        };
    }
}
