/*
 * CResolution reads modes with EnumDisplaySettings and applies them with the two change calls. The
 * window and parameter arguments of ChangeDisplaySettingsEx are typed as strings so callers can
 * pass null.
 */
using DEVMODE = SetResolution.Program.DEVMODE;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke wrappers over user32 and kernel32 display calls, all working on DEVMODE, plus the
/// status codes the callers compare against.
/// </summary>
class User_32
{
    [DllImport("user32.dll", EntryPoint = "EnumDisplaySettings")]

    public static extern int EnumDisplaySettings(string deviceName
        , int modeNum,  ref DEVMODE devMode);

    [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettings")]

    public static extern int ChangeDisplaySettings(ref DEVMODE devMode
        , int flags);

    [DllImport("user32.dll", EntryPoint = "ChangeDisplaySettingsEx")]

    public static extern int ChangeDisplaySettingsEx(string deviceName
        , ref DEVMODE devMode, string hwnd
        , int flags, string lParam);

    [DllImport("kernel32.dll", EntryPoint = "GetLastError", SetLastError = true)]

    public static extern int GetLastError();

    /// <summary>
    /// Passed as the mode index to get the current mode rather than an entry of the supported-mode
    /// list.
    /// </summary>
    public const int ENUM_CURRENT_SETTINGS = -1;
    public const int CDS_UPDATEREGISTRY     = 0x01;
    /// <summary>
    /// CDS_TEST checks a mode without applying it, while CDS_UPDATEREGISTRY applies it and also
    /// stores it in the user's profile.
    /// </summary>
    public const int CDS_TEST               = 0x02;

    public const int DISP_CHANGE_SUCCESSFUL = 0;
    public const int DISP_CHANGE_RESTART    = 1;
    public const int DISP_CHANGE_FAILED     = -1;
    public const int DISP_CHANGE_BADMODE    = -2;
}
