/*
 * Holds popup, product, user locale, date and scale fields as plain string properties with no
 * logic or validation, so every value, including dates, is stored exactly as the caller formats
 * it.
 */
namespace JalleTro.Models;

public class MastiffRequest
{
    public string PopupReminder { get; set; }

    public string ProductNameOID { get; set; }

    public string ProductSeriesOID { get; set; }

    public string ProductAudience { get; set; }

    public string PopupCampaign { get; set; }

    public string ProductLineGroup { get; set; }

    public string HardwareFamilyCode { get; set; }

    public string UserCountryCode { get; set; }

    public string UserLanguage { get; set; }

    public string BornOnDate { get; set; }

    public string MFGDate { get; set; }

    public string WSD { get; set; }

    public string WED { get; set; }

    public string CED { get; set; }

    public string SerialNumber { get; set; }

    public string ProductNumber { get; set; }

    public string ProductName { get; set; }

    public string PL2LetterCode { get; set; }

    public string ProductType { get; set; }

    public string UUID { get; set; }

    public string IIEligible { get; set; }

    public string IISubscribed { get; set; }

    /// <summary>
    /// ScaleX and ScaleY are strings too, so numeric formatting, including the decimal separator,
    /// is chosen by whoever fills them.
    /// </summary>
    public string ScaleX { get; set; }

    public string ScaleY { get; set; }

}
