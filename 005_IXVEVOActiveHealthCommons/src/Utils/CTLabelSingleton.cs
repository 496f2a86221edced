/*
 * Parses a 14-character label into commodity, assembly, revision, supplier and manufacture-week
 * fields by fixed character positions. The shared instance only acts as a factory that hands back
 * a new CTLabelInfo on each call. The commodity name comes from a table keyed by the first
 * character, and the week code is converted by ManufactureDateUtils.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public sealed class CTLabelSingleton
    {
        /// <summary>
        /// Keys are single uppercase characters; a first character not present here, such as a
        /// lowercase letter, yields the "Invalid commodity code" text instead.
        /// </summary>
        private static Dictionary<String, String> COMMODITY_CODES = new Dictionary<String, String> {
				{"1", "Floppy Drive"},
				{"2", "Hard Drive"},
				{"3", "Monitor"},
				{"4", "Tape Drive"},
				{"5", "Power Supply"},
				{"6", "Battery"},
				{"7", "ODD (CD ROM, DVD or DVD/CD Combo )"},
				{"8", "Sheetmetal"},
				{"9", "Plastics"},
				{"A", "Fan"},
				{"B", "Keyboard"},
				{"C", "LCD Display Module"},
				{"D", "Multimedia"},
				{"E", "Electro-Mechanical"},
				{"F", "Input Device"},
				{"G", "Communication Device"},
				{"H", "Media"},
				{"J", "I/R Device"},
				{"K", "Networking/Internet"},
				{"L", "Super Midas Chassis/Barebone"},
				{"M", "Printer"},
				{"N", "inactive DVD or DVD/CD Combo"},
				{"P", "PCA"},
				{"Q", "Chassis Drawer"},
				{"R", "Memory Module"},
				{"T", "Processor"},
				{"U", "Solid State Drive (SSD)"},
				{"W", "Power Adapters"}
			};

        private static CTLabelSingleton _instance = null;

        public static CTLabelSingleton Instance
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                if (_instance == null)
                {
                    _instance = new CTLabelSingleton();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Nothing is cached; each call parses the label again into a new object.
        /// </summary>
        public CTLabelInfo GetCTLabelInfo(String ctNumber)
        {
            return new CTLabelInfo(ctNumber);
        }

        public class CTLabelInfo
        {
            public String CommodityType { get; private set; }
            public String AssemblyCode { get; private set; }
            public String RevisionLevel { get; private set; }
            public String SupplierCode { get; private set; }
            public DateTime ManufactureWeek { get; private set; }

            private CTLabelInfo()
            {
            }

            public CTLabelInfo(String ctLabel)
            {
                // A null label or one whose length is not exactly 14 does not throw; it gets "NA"
                // in every text field and a fixed date of 3 January 2000.
                if (!IsValidCtLabel(ctLabel))
                {
                    this.CommodityType = "NA";
                    this.AssemblyCode = "NA";
                    this.RevisionLevel = "NA";
                    this.SupplierCode = "NA";
                    this.ManufactureWeek = new DateTime(2000, 01, 3);
                    return;
                }
                String commodityType;
                // On a miss, TryGetValue leaves commodityType null, and the next line turns that
                // into the error text.
                CTLabelSingleton.COMMODITY_CODES.TryGetValue(ctLabel.Substring(0, 1), out commodityType);

                this.CommodityType = commodityType ?? "Invalid commodity code -> " + ctLabel.Substring(0, 1);
                // Example: "2ABCD01XY12345" gives CommodityType "Hard Drive", AssemblyCode "ABCD",
                // RevisionLevel "01", SupplierCode "XY" and week code "12". Characters 11 to 13
                // are never read.
                this.AssemblyCode = ctLabel.Substring(1, 4) ?? "NA";
                this.RevisionLevel = ctLabel.Substring(5, 2) ?? "NA";
                this.SupplierCode = ctLabel.Substring(7, 2) ?? "NA";
                String anManufactureWeek = ctLabel.Substring(9, 2);
                this.ManufactureWeek = ManufactureDateUtils.GetDateTimeForManufactureWeekCode(anManufactureWeek);
                
            }

            public bool IsValidCtLabel(String ctLabel)
            {
                // Only null and length are checked, not the characters themselves.
                return (ctLabel != null && ctLabel.Length == 14);
            }
        }
    }
}
