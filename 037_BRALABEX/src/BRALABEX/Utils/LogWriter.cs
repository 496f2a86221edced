using System;
using System.IO;

namespace BRALABEX.Utils
{
    /// <summary>
    /// The program's trace of what each step did: one time-stamped line an entry in
    /// BRALABEXLog.txt beside the XML log.
    /// </summary>
    public class LogWriter
    {
        private static readonly object Lock = new object();
        private static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            CommonUtils.GetHPPath(), "HP Support Framework", "Logs", "Application", "CyneVan", "BRALABEXLog.txt");

        public void AddEntry(string entry)
        {
            try
            {
                lock (Lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + entry + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // The trace never stops a step.
            }
        }
    }
}
