namespace BRALABEX.Utils
{
    /// <summary>A product of the product information service's answer.</summary>
    public class ProductInformation
    {
        /// <summary>Address of the product's small image.</summary>
        public string SmImgUri { get; set; }
    }
}
