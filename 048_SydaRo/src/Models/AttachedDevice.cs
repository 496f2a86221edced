namespace SydaRo.Models
{
    /// <summary>A device attached to the computer (a printer or a monitor), named by its serial number.</summary>
    public class AttachedDevice : GenericProductBase
    {
        public bool IsSimulatedProduct;

        protected override int AssumedBaseWarrantyPeriod => 1;

        /// <summary>Unless only parsing an entitlement, the device's warranty is read at once.</summary>
        public AttachedDevice(string pLineGroup, string pNumber, string sNumber, string sModel, bool isSimulated = false, bool isForParsing = false)
        {
            ProductLineGroup = pLineGroup;
            ProductNumber = pNumber;
            SerialNumber = sNumber;
            ProductName = sModel;
            IsSimulatedProduct = isSimulated;
            if (!isForParsing)
                Warranty = new warrantyInfo(this);
        }
    }
}
