namespace BRALABEX.Utils
{
    /// <summary>An error code of the XML log with its recommendation, posted as a state-data message.</summary>
    public class CustomMessage
    {
        public string code;
        public string message;
    }
}
