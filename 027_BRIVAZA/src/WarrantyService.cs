using System.Collections.Generic;

namespace BRIVAZA
{
    /// <summary>
    /// A device to look up: its serial and product numbers.
    /// </summary>
    class ProductInfo
    {
        public ProductInfo(string serialNumber, string productNumber)
        {
            SerialNumber = serialNumber;
            ProductNumber = productNumber;
        }

        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
    }

    /// <summary>
    /// The body that the warranty service takes: up to ten devices and the asking client.
    /// </summary>
    class OSRequest
    {
        public List<ProductInfo> Devices { get; set; }
        public string ClientId { get; set; }
    }

    /// <summary>
    /// The query string of a warranty request.
    /// </summary>
    class OSRequestQuery
    {
        public string CountryCode { get; set; }
        public string Locale { get; set; }
    }

    /// <summary>
    /// The warranty service's answer: one reply per device, and the faults of the request.
    /// </summary>
    class WarrantyResponse
    {
        public List<WarrantyResponseV2> Devices { get; set; }
        public List<FaultItem> FaultItemList { get; set; }
    }

    class FaultItem
    {
        public string ReturnCode { get; set; }
        public string DebugStatusText { get; set; }
    }

    /// <summary>
    /// One device's reply: its entitlements, first the one that decides, and the reply's state
    /// and message codes.
    /// </summary>
    class WarrantyResponseV2
    {
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string State { get; set; }
        public string StatusDetail { get; set; }
        public string MsgCodes { get; set; }
        public string Countries { get; set; }
        public List<string> SupportCode { get; set; }
        public List<LstServiceObligationHeader> Entitlements { get; set; }
    }

    /// <summary>
    /// An entitlement; WarrantyType 1 is the hardware warranty, 2 to 4 care packs and contracts,
    /// 5 one without dates.
    /// </summary>
    class LstServiceObligationHeader
    {
        public int? WarrantyType { get; set; }
        public int? StatusCode { get; set; }
        public string WarrantyStartDate { get; set; }
        public string WarrantyEndDate { get; set; }
    }
}
