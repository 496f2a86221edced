namespace IXVEVO.SUDFClient.ScanParams
{
    /// <summary>What a task runs for (a printer's numbers, for the printer update tasks).</summary>
    public interface IParams
    {
    }
}
