/*
 * Builds Windows device I/O control codes for the USB scan and USB print drivers using the
 * standard CTL_CODE bit layout. Each code is a static int that is computed once, when the class is
 * first used.
 */
namespace HPUIODataProvider.UIOResources.UnifiedIODotNET
{
    public class ioctl
    {
        private const int FILE_DEVICE_USB_SCAN = 0x00008000;
        private const int USBPRINT_IOCTL_INDEX = 0;
        private const int FILE_DEVICE_UNKNOWN = 0x00000022;
        private const int IOCTL_INDEX = 0x00000800;
        private const int METHOD_BUFFERED = 0;
        private const int FILE_ANY_ACCESS = 0;

        /// <summary>
        /// Packs the device type into bits 16 and up, access into bits 14-15, the function into
        /// bits 2-13 and the transfer method into bits 0-1. The parts are ORed without masking, so
        /// a part too large for its field spills into the next field.
        /// </summary>
        private static int CTL_CODE(int DeviceType, int Function, int Method, int Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        /// <summary>
        /// 0x8000 shifted left 16 sets the sign bit, so with function 0x800 this gives 0x80002000,
        /// which as an int is -2147475456. Every scan code here is negative for the same reason,
        /// which matters wherever one is compared or printed as a signed number.
        /// </summary>
        public static int IOCTL_GET_VERSION = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 0, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_CANCEL_IO = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 1, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_WAIT_ON_DEVICE_EVENT = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 2, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_READ_REGISTERS = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 3, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_WRITE_REGISTERS = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 4, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_GET_CHANNEL_ALIGN_RQST = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 5, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_GET_DEVICE_DESCRIPTOR = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 6, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_RESET_PIPE = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 7, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_GET_USB_DESCRIPTOR = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 8, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_SEND_USB_REQUEST = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 9, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_GET_PIPE_CONFIGURATION = CTL_CODE(FILE_DEVICE_USB_SCAN, IOCTL_INDEX + 10, METHOD_BUFFERED, FILE_ANY_ACCESS);


        public static int IOCTL_USBPRINT_GET_LPT_STATUS = CTL_CODE(FILE_DEVICE_UNKNOWN, USBPRINT_IOCTL_INDEX + 12, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// Printer codes use device type 0x22 and small function numbers. For example, function 13
        /// gives (0x22 &lt;&lt; 16) | (13 &lt;&lt; 2) = 0x220034, and function 12 on the line above
        /// gives 0x220030.
        /// </summary>
        public static int IOCTL_USBPRINT_GET_1284_ID = CTL_CODE(FILE_DEVICE_UNKNOWN, USBPRINT_IOCTL_INDEX + 13, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_USBPRINT_VENDOR_SET_COMMAND = CTL_CODE(FILE_DEVICE_UNKNOWN, USBPRINT_IOCTL_INDEX + 14, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_USBPRINT_VENDOR_GET_COMMAND = CTL_CODE(FILE_DEVICE_UNKNOWN, USBPRINT_IOCTL_INDEX + 15, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static int IOCTL_USBPRINT_SOFT_RESET = CTL_CODE(FILE_DEVICE_UNKNOWN, USBPRINT_IOCTL_INDEX + 16, METHOD_BUFFERED, FILE_ANY_ACCESS);

    }
}
