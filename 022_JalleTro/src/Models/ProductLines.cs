using System.Collections.Generic;

namespace JalleTro.Models
{
    /// <summary>The product lines of consumer printers; every other printer counts as commercial.</summary>
    public static class ProductLines
    {
        private static readonly HashSet<string> ConsumerPrinters = new HashSet<string> { "2N", "5M", "7T", "DU", "K5", "4H", "GC", "2Q", "IR", "E4", "LG", "N0", "LE", "L9" };

        public static bool IsConsumerPrinter(string productLineCode)
        {
            return productLineCode != null && ConsumerPrinters.Contains(productLineCode);
        }
    }
}
