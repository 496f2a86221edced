using System;
using System.Runtime.InteropServices;

namespace SolutionsFrameworkService.ELRITRA.Utils
{
    public static class Winsock
    {
        private const int AF_INET = 2;
        private const int TCP_TABLE_OWNER_PID_ALL = 5;
        private const int RowSize = 24; // MIB_TCPROW_OWNER_PID: state, local address, local port, remote address, remote port, pid

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);

        /// <summary>
        /// Id of the process whose IPv4 TCP connection has the given local port; 0 when none does or
        /// the host has no such table.
        /// </summary>
        public static int MapLocalPortToProcessId(int port)
        {
            int size = 0;
            try
            {
                GetExtendedTcpTable(IntPtr.Zero, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
            }
            catch (Exception) // no iphlpapi off Windows
            {
                return 0;
            }
            IntPtr table = Marshal.AllocHGlobal(size);
            try
            {
                if (GetExtendedTcpTable(table, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0) != 0)
                {
                    return 0;
                }
                int rows = Marshal.ReadInt32(table);
                for (int i = 0; i < rows; i++)
                {
                    IntPtr row = table + 4 + i * RowSize;
                    // The port is in network byte order in the low word.
                    if ((Marshal.ReadByte(row, 8) << 8 | Marshal.ReadByte(row, 9)) == port)
                    {
                        return Marshal.ReadInt32(row, 20);
                    }
                }
                return 0;
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
        }
    }
}
