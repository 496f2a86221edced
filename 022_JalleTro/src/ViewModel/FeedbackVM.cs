using System.Web;
using JalleTro.Utils;

namespace JalleTro.ViewModel
{
    /// <summary>The feedback overlay's report: which application and product it is about.</summary>
    public class FeedbackVM : BindableBase
    {
        public string BuildQueryString()
        {
            Models.GenericProductBase product = Common.AppInstance.CurrentProduct;
            return "?App=" + HttpUtility.UrlEncode(Common.AppProductName) +
                   "&Version=" + HttpUtility.UrlEncode(System.Windows.Forms.Application.ProductVersion) +
                   "&ProductNumber=" + HttpUtility.UrlEncode(product?.ProductNumber ?? string.Empty) +
                   "&SerialNumber=" + HttpUtility.UrlEncode(product?.SerialNumber ?? string.Empty);
        }
    }
}
