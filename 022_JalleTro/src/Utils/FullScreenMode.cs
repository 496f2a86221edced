using System.Runtime.InteropServices;

namespace JalleTro.Utils
{
    /// <summary>Whether the user is busy with a full-screen application, a game or a presentation.</summary>
    public static class FullScreenMode
    {
        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);

        // QUNS_BUSY, QUNS_RUNNING_D3D_FULL_SCREEN, QUNS_PRESENTATION_MODE
        public static bool CheckFullScreen()
        {
            int state;
            return SHQueryUserNotificationState(out state) == 0 && (state == 2 || state == 3 || state == 4);
        }
    }
}
