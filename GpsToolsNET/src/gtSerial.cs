/*
 * Manages one serial port handle, where zero means closed, plus static checks of baud rates and
 * port numbers and helpers that list ports. A static flag shared by the whole process switches the
 * port rule between a 0 to 9 range and a 1 to 256 range. It also sets the limit passed to
 * GetFreePorts.
 */
using System.Runtime.InteropServices;

namespace GpsToolsNET {
    internal partial class gtSerial: gtObject {
        private int m_port_handle;
        /// <summary>
        /// Process-wide and changed only through SetWinCETestMode, so it affects every instance and
        /// every static check.
        /// </summary>
        private static bool m_bWinCE = false;
        public gtSerial() {
            bool done = false;
            try {
                m_port_handle = 0;
                done = true;
            }
            finally {
                if (!done) {
                    Destroy();
                }
            }
        }
        public override void Close() {
            // Stored error state is cleared even when no port is open.
            if (m_err_num != 0) {
                m_clear_err();
            }
            int port_handle = m_port_handle;
            if (port_handle != 0) {
                gtGlobals.CloseHandleXP(port_handle);
                // Resetting to zero makes IsOpened false and makes a second Close do nothing.
                m_port_handle = 0;
            }
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsOpened() {
            bool opened;
            if (m_port_handle == 0) {
                opened = false;
            }
            else {
                opened = true;
            }
            return opened;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool ValidBaudRate(int baudrate) {
            // Only the listed rates, including 0, are accepted: 9600 returns true, 9601 returns
            // false.
            switch (baudrate) {
            case 300:
            case 0:
            case 110:
            case 14400:
            case 57600:
            case 19200:
            case 38400:
            case 56000:
            case 1200:
            case 600:
            case 2400:
            case 4800:
            case 9600:
            case 115200:
            case 128000:
            case 256000:
                return true;
            }
            return false;
        }
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool ValidPort(int port) {
            bool valid;
            if (m_bWinCE) {
                // Port 0 is valid only in this mode and ports 10 to 256 only outside it:
                // ValidPort(0) is true here, ValidPort(10) is false.
                valid = port <= 9 && port >= 0;
            }
            else {
                valid = port <= 256 && port > 0;
            }
            return valid;
        }
        public static gtLinkedList GetPorts([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDescription, int iPortMask, gtString strPrefix) {
            return GetPorts(bDescription, iPortMask, strPrefix, null);
        }
        public static gtLinkedList GetPorts([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDescription, int iPortMask) {
            return GetPorts(bDescription, iPortMask, null, null);
        }
        public static gtLinkedList GetPorts([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDescription) {
            return GetPorts(bDescription, 0, null, null);
        }
        public static gtLinkedList GetPorts() {
            // Defaults ask for descriptions, with a zero mask and no prefix or fourth argument.
            return GetPorts(true, 0, null, null);
        }
        public static gtLinkedList GetFreePorts() {
            gtLinkedList ports;
            if (m_bWinCE) {
                // The limit passed is 9 here and 32 otherwise, both below the 256 that ValidPort
                // allows.
                ports = GetFreePorts(9);
            }
            else {
                ports = GetFreePorts(32);
            }
            return ports;
        }
        public static void SetWinCETestMode([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool v) {
            gtSerial.m_bWinCE = v;
        }
        public void Destroy() {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}
