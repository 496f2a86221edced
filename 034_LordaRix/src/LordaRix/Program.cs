namespace LordaRix
{
    /// <summary>
    /// Started with the LordaRix:// link (or a switch such as /isadminstrator) as its arguments.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            new Parser().ParseArguments(args);
        }
    }
}
