namespace IXVEVO.SUDFClient.ScanResult
{
    /// <summary>One item that a detect task finds (an update with its status).</summary>
    public interface IScanResult
    {
    }
}
