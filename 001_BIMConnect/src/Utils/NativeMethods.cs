/*
 * P/Invoke declarations into a native profile library. Both functions take a profile name as a
 * wide string, fill values through ref double parameters and return an int.
 */
using System.Runtime.InteropServices;

namespace BIMConnect.Utils
{
    public static class NativeMethods
    {
        [DllImport("AdvanceGTCProfiles16_64.dll", EntryPoint = "GetProfileInformation")]
        internal static extern int GetProfileInformation
        (
            [MarshalAs(UnmanagedType.LPWStr)] string strProfile,
            ref double dfDeltaX,
            ref double dfDeltaY,
            ref double dfProfileHeight,
            ref double dfProfileWidth
        );

        [DllImport("AdvanceGTCProfiles16_64.dll", EntryPoint = "getRefOffsets")]
        internal static extern int getRefOffsets
        (
            [MarshalAs(UnmanagedType.LPWStr)] string strProfile,
            eRefAxis refAxis,
            ref double dfOffsetX,
            ref double dfOffsetY
        );
    }

    /// <summary>
    /// Reference axis positions passed to getRefOffsets. The native side receives the raw numbers,
    /// so 0 to 9 and the separate web codes 101, 104 and 107 must keep these exact values.
    /// </summary>
    public enum eRefAxis
    {
        kUpperLeft = 0,
        kUpperSys = 1,
        kUpperRight = 2,
        kMidLeft = 3,
        kSysSys = 4,
        kMidRight = 5,
        kLowerLeft = 6,
        kLowerSys = 7,
        kLowerRight = 8,
        kContourCenter = 9,
        kUpperWeb = 101,
        kSysWeb = 104,
        kLowerWeb = 107
    }
}
