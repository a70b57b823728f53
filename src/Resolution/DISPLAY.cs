/*
 * Fields are marshaled in declaration order as ANSI text, each string copied inline into a fixed
 * buffer of SizeConst characters; reordering fields or changing a size shifts every later field.
 */
using System.Runtime.InteropServices;
namespace Resolution
{
    /// <summary>
    /// The DISPLAY_DEVICE record that Program's EnumDisplayDevices declaration marshals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    class DISPLAY
    {
        /// <summary>
        /// Holds the record's marshaled size, which the Win32 call expects set before it runs.
        /// </summary>
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }
}
