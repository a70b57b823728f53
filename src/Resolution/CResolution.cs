/*
 * Changes and reads the display mode through the User_32 wrappers. Both setRes overloads copy the
 * current mode from EnumDisplaySettings and overwrite width, height, refresh rate and 32-bit
 * colour. They then pass the same DEVMODE back to a change call and return true only when the
 * first change call returns neither DISP_CHANGE_FAILED nor DISP_CHANGE_BADMODE. detectCurrent
 * stores the primary display's current mode in the dm field, which the three current getters read,
 * so it has to run first; before that they return 0 from the zeroed struct.
 */
using DEVMODE = SetResolution.Program.DEVMODE;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace Resolution
{
    class CResolution
    {
        /// <summary>
        /// Mode captured by detectCurrent; after a failed enumeration it holds -1 for width, height
        /// and rate.
        /// </summary>
        DEVMODE dm;
        /// <summary>
        /// Works on a named display. An enumeration failure is logged with the last error code and
        /// ends in false rather than an exception, and the result of the second change call is not
        /// checked.
        /// </summary>
        public bool setRes(string deviceName, int hor,
                   int ver, int hz)
        {
            try
            {
                Screen PrimaryScreen = Screen.PrimaryScreen;
                DEVMODE vDevMode = new DEVMODE();
                // EnumDisplaySettings reads dmSize to know how much of the struct it may fill, so
                // it must be set before the call.
                vDevMode.dmSize = (short)Marshal.SizeOf(vDevMode);
                if (0 != User_32.EnumDisplaySettings(deviceName, User_32.ENUM_CURRENT_SETTINGS, ref vDevMode))
                {
                    vDevMode.dmPelsWidth = hor;
                    vDevMode.dmPelsHeight = ver;
                    vDevMode.dmBitsPerPel = 32;
                    vDevMode.dmDisplayFrequency = hz;
                    // Applies the mode to deviceName. Only on success is the same mode applied
                    // again.
                    int iRet = User_32.ChangeDisplaySettingsEx(deviceName, ref vDevMode, null, User_32.CDS_UPDATEREGISTRY, null);

                    SetResolution.KeyLog.dbgPrint(deviceName + " ChangeDisplaySettingsEx " + hor + "x" + ver + " " + hz + "Hz return code:" + iRet);
                    // Any other code, such as DISP_CHANGE_SUCCESSFUL (0) or DISP_CHANGE_RESTART
                    // (1), falls to the else branch and counts as success.
                    if (User_32.DISP_CHANGE_FAILED == iRet)
                        SetResolution.KeyLog.dbgPrint("set dislplay setting failed, DISP_CHANGE_FAILED");
                    else if (User_32.DISP_CHANGE_BADMODE == iRet)
                        SetResolution.KeyLog.dbgPrint("set dislplay setting failed, DISP_CHANGE_BADMODE");
                    else
                    {
                        User_32.ChangeDisplaySettingsEx(deviceName, ref vDevMode, null, User_32.CDS_UPDATEREGISTRY, null);
                        return true;
                    }
                }
                else
                    SetResolution.KeyLog.dbgPrint("can't Enum Display Settings , LastError = " + User_32.GetLastError());

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Works on the primary display by passing a null device name. CDS_TEST first asks whether
        /// the mode would be accepted without applying it, and only then is it applied with
        /// CDS_UPDATEREGISTRY, whose return value is not checked. Unlike the named overload, an
        /// enumeration failure throws.
        /// </summary>
        public bool setRes(int hor, int ver,int hz)
        {
            try
            {
                Screen PrimaryScreen = Screen.PrimaryScreen;

                DEVMODE vDevMode = new DEVMODE();
                // Fills the two fixed 32-character text fields before the struct is marshalled.
                vDevMode.dmDeviceName = new String(new char[32]);
                vDevMode.dmFormName = new String(new char[32]);
                vDevMode.dmSize = (short)Marshal.SizeOf(vDevMode);
                if (0 != User_32.EnumDisplaySettings(null, User_32.ENUM_CURRENT_SETTINGS, ref vDevMode))
                {
                    vDevMode.dmPelsWidth = hor;
                    vDevMode.dmPelsHeight = ver;
                    vDevMode.dmBitsPerPel = 32;
                    vDevMode.dmDisplayFrequency = hz;
                    int iRet = User_32.ChangeDisplaySettings(ref vDevMode, User_32.CDS_TEST);

                    SetResolution.KeyLog.dbgPrint("32bit ChangeDisplaySetting return code:" + iRet);
                    if (User_32.DISP_CHANGE_FAILED == iRet)
                        SetResolution.KeyLog.dbgPrint("set dislplay setting failed, DISP_CHANGE_FAILED");
                    else if (User_32.DISP_CHANGE_BADMODE == iRet)
                        SetResolution.KeyLog.dbgPrint("set dislplay setting failed, DISP_CHANGE_BADMODE");
                    else
                    {
                        User_32.ChangeDisplaySettings(ref vDevMode, User_32.CDS_UPDATEREGISTRY);
                        return true;
                    }
                }
                else
                    throw new Exception("can't Enum Display Settings , LastError = " + User_32.GetLastError());

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void detectCurrent()
        {
            try
            {
                dm = new DEVMODE();
                dm.dmDeviceName = new String(new char[32]);
                dm.dmFormName = new String(new char[32]);
                dm.dmSize = (short)Marshal.SizeOf(dm);
                // Width, height and rate are set to -1 before throwing, so a caller that catches
                // the exception and still calls the getters sees -1 rather than a real mode.
                if (0 == User_32.EnumDisplaySettings(null, User_32.ENUM_CURRENT_SETTINGS, ref dm))
                {
                    dm.dmPelsWidth = -1;
                    dm.dmPelsHeight = -1;
                    dm.dmDisplayFrequency = -1;
                    throw new Exception("can't Enum Display Settings GetLastError" +
                        User_32.GetLastError());               
                }
            }
            catch ( Exception e)
            {
                throw e;
            }

        }
        public int currentHeight()
        {
            return dm.dmPelsHeight;
        }
        public int currentWidth()
        {
            return dm.dmPelsWidth;
        }
        public int currentFQ() 
        {
            return dm.dmDisplayFrequency;
        }
    }
}
