namespace IXVEVO.ActiveHealth.Commons.Objects
{
    /// <summary>
    /// Named by the utilities of this folder; none of them reads a member of it yet.
    /// </summary>
    public static class SystemInfo
    {
    }
}
