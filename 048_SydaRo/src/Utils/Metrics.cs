namespace SydaRo.Utils
{
    /// <summary>The dashboard's usage tracking indexes beside the numbered ones the product rows send.</summary>
    public static class Metrics
    {
        public enum Task
        {
            WarrantyResultWindowClose = 73,
            ViewAdditionalInformation = 80
        }
    }
}
