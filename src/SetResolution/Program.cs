/*
 * Picks and applies a display mode on a worker thread. doWork starts the registry log and waits
 * until \\.\DISPLAY1 can enumerate a mode. It then asks GetEDIDData for a mode, gathered from
 * GetEdid.exe runs through registry values under szEDIDUtilRoot and settled by a majority vote. A
 * nonzero mode is applied with CResolution.setRes, up to ten tries. Failing that, the widest
 * supported mode decides between 1440x900 and 1024x768 at 75 Hz, and a marker file in the system
 * OEM folder is created or deleted once the change is confirmed. resZero, all zeros, marks "no
 * result" throughout.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Text;
using Microsoft.Win32;


namespace SetResolution
{
    /// <summary>
    /// One voting bucket in GetEDIDData: a distinct reading and how many readings equal it in all
    /// three fields.
    /// </summary>
    public struct MyBasket
    {
        public int count;
        public ResInfor resValue;
    }
    /// <summary>
    /// A display mode as width, height and refresh rate in Hz; a zero hor is treated as no reading.
    /// </summary>
    public struct ResInfor
    {
        public int hor;
        public int ver;
        public int hz;
    }
    class Program
    {
        [DllImport("user32.dll")]
        private static extern bool EnumDisplayDevices(
        string lpDevice, int iDevNum,
        [In, Out] Resolution.DISPLAY lpDisplayDevice, int dwFlags);

        /// <summary>
        /// Used by listResolution, checkVedioCardIsReady and doWork, while CResolution goes through
        /// User_32; both take this same DEVMODE.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int EnumDisplaySettings(
            string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetShortPathName(
        [MarshalAs(UnmanagedType.LPTStr)]
           string lpszLongPath,
        [MarshalAs(UnmanagedType.LPTStr)]
           StringBuilder lpszShortPath,
        int cchBuffer);

        /// <summary>
        /// Mirrors the Win32 display DEVMODE field by field in order, and the ByValTStr fields
        /// marshal as fixed 32-character Ansi arrays. Marshal.SizeOf of this layout is what every
        /// caller stores in dmSize, so adding, removing or reordering fields changes what the API
        /// reads and writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;     //union not considered
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        };



        /// <summary>
        /// Key from which hor, ver and hz are read after each GetEdid.exe run; DeleteResultKey
        /// removes it before every run.
        /// </summary>
        public string szEDIDResult = @"Software\AlririoUtil\SetResolution\EDIDResult";
        public string szEDIDContent = @"Software\AlririoUtil\SetResolution\EDIDContent";
        /// <summary>
        /// Same path KeyLog logs under, so KeyLog.getKey also deletes both result keys.
        /// </summary>
        public string szEDIDUtilRoot = @"Software\AlririoUtil\SetResolution";
        public RegistryKey logKey = null;

        // get EDID data 5 times(mount)
        public int iGetTimeMount = 5;

        // use for return 0,0,0
        public ResInfor resZero;
        public Program()
        {
            resZero = new ResInfor();
            resZero.ver = 0;
            resZero.hor = 0;
            resZero.hz = 0;
        }
        /// <summary>
        /// Returns whatever the 256-character buffer holds after the call; the length
        /// GetShortPathName returns is not used.
        /// </summary>
        public string ToShortPathName(string strLongFileName)
        {
            StringBuilder shortFN = new StringBuilder(256);
            GetShortPathName(strLongFileName, shortFN, shortFN.Capacity);
            return shortFN.ToString();
        }
        /// <summary>
        /// Logs every mode \\.\DISPLAY1 reports, asking for index 0, 1, 2 and so on until
        /// EnumDisplaySettings returns 0. maxHor and verAtMaxHor follow the same rule as in doWork
        /// but are not returned.
        /// </summary>
        public void listResolution()
        {
            // list all of the support resolution in this card
            DEVMODE vDevMode = new DEVMODE();
            vDevMode.dmSize = (short)Marshal.SizeOf(vDevMode);
            string name = @"\\.\DISPLAY1";

            int i = 0;
            int maxHor = 0;
            int verAtMaxHor = 0;
            KeyLog.dbgPrint("list all of the support mode in this video card");
            while (0 != EnumDisplaySettings(name, i, ref vDevMode))
            {
                KeyLog.dbgPrint(vDevMode.dmPelsWidth + "x" + vDevMode.dmPelsHeight
                    + "\tBits: " + vDevMode.dmBitsPerPel + "\thzuency:" +
                    vDevMode.dmDisplayFrequency);

                if (vDevMode.dmPelsWidth > maxHor)
                {
                    maxHor = vDevMode.dmPelsWidth;
                    verAtMaxHor = vDevMode.dmPelsHeight;
                }
                else if (vDevMode.dmPelsWidth == maxHor)
                {
                    if (vDevMode.dmPelsHeight > verAtMaxHor)
                        verAtMaxHor = vDevMode.dmPelsHeight;
                }

                i++;
            }
        }
        /// <summary>
        /// The adapter counts as ready once mode index 0 of \\.\DISPLAY1 can be enumerated; any
        /// exception is logged and counts as not ready.
        /// </summary>
        public bool checkVedioCardIsReady()
        {
            try
            {
                DEVMODE vDevMode = new DEVMODE();
                vDevMode.dmSize = (short)Marshal.SizeOf(vDevMode);
                string name = @"\\.\DISPLAY1";

                // to be sure that the Video Card is ready
                if (0 == EnumDisplaySettings(name, 0, ref vDevMode))
                {
                    KeyLog.dbgPrint("the Video card is not ready");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint(e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Creates the OEM folder under the system directory if needed, plus an empty marker file
        /// in it, truncating any existing one. doNormal deletes the same file, and failures here
        /// are only logged.
        /// </summary>
        public void doWide()
        {
            try
            {
                System.IO.Directory.CreateDirectory(Environment.SystemDirectory + @"\OEM");
                StreamWriter sw = System.IO.File.CreateText(Environment.SystemDirectory + @"\OEM\acerwide.dat");
                sw.Close();
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint(e.ToString());
            }
        }
        /// <summary>
        /// The return value of setRes is not used. Success is judged by re-reading the current mode
        /// and comparing width and height only, so a different refresh rate still counts.
        /// Exceptions from either step are logged, not passed on.
        /// </summary>
        public void doNormal()
        {
            // default resolution is 1024x768 @75Hz  
            try
            {
                Resolution.CResolution res = new Resolution.CResolution();
                KeyLog.dbgPrint("try to set 1024x768 75hz");
                res.setRes(1024, 768, 75);

                res.detectCurrent();
                if (res.currentWidth() == 1024 && res.currentHeight() == 768)
                {
                    if (System.IO.File.Exists(Environment.SystemDirectory + @"\OEM\acerwide.dat"))
                        System.IO.File.Delete(Environment.SystemDirectory + @"\OEM\acerwide.dat");
                    KeyLog.dbgPrint("end to set 1024x768 75hz, success");
                }
                else
                    KeyLog.dbgPrint("set failed ");
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint(e.ToString());
            }
          }
        /// <summary>
        /// Clears the previous result keys before starting, so a reading left by an earlier run
        /// cannot be counted again. Close releases the Process object without waiting, and
        /// GetEDIDData waits by polling for the process name. Returns false only when setup or
        /// Start throws.
        /// </summary>
        public bool exeEDIDproc()
        {
            try
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = @"GetEdid.exe";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.CreateNoWindow = true;
                DeleteResultKey(); // clean result key
                proc.Start();
                proc.Close();
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint(e.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// Kills only the first process found with that name.
        /// </summary>
        public void KillEDIDProcess()
        {
            try
            {
                Process[] p = System.Diagnostics.Process.GetProcessesByName("GetEdid");
                if (p.Length > 0)
                    p[0].Kill();
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint("KillEDIDProcess, " + e.ToString());
            }
        }
        /// <summary>
        /// Returns true when the file exists and its first line can be read; the line itself is
        /// discarded.
        /// </summary>
        public bool GetDetailTiming(string fileName)
        {
            try
            {
                StreamReader file;

                if (File.Exists(fileName) == false)
                {
                    KeyLog.dbgPrint("the EDID result file isn't exist yet");
                    return false;
                }
                file = new StreamReader(fileName);
                file.ReadLine();    // jump fisr line 
                file.Close();
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint(e.ToString());
                return false;
            }

            KeyLog.dbgPrint("the EDID result file exist!");
            return true;

        }
        /// <summary>
        /// Success means EDIDResult holds a hor string that parses to a nonzero number: "1440"
        /// gives true, while "0" or "" gives false. A missing key, a missing value, a non-string
        /// value (the cast throws) or unparsable text all end in the catch and give false as well.
        /// </summary>
        public bool SuccessGetEDID()
        {
            try
            {
                RegistryKey softKey = Registry.CurrentUser.CreateSubKey(szEDIDUtilRoot);
                if (softKey is null)
                {
                    return false;
                }

                RegistryKey tgtKey2 = softKey.OpenSubKey("EDIDResult");
                Object tmpEDIDValue = tgtKey2.GetValue("hor");
                tgtKey2.Close();
                String value = (string)tmpEDIDValue;

                if (value == "" || int.Parse(value) == 0)
                    return false;
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint("SuccessGetEDID "+e.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// Logs the data of every value under keyPath without value names, and CreateSubKey creates
        /// the key if it is missing. Exceptions are not caught here, so inside GetEDIDData they
        /// reach its catch and end in resZero.
        /// </summary>
        public void dumpRegKeyValue(string keyPath)
        {
            RegistryKey softKey = Registry.CurrentUser.CreateSubKey(keyPath);
            if (softKey is null)
            {
                return;
            }

            // dump the detail information of keyPath
            KeyLog.dbgPrint("dump the content for " + keyPath);
            string[] valueName = softKey.GetValueNames();
            for (int i = 0; i < valueName.Length; i++)
            {
                KeyLog.dbgPrint(softKey.GetValue(valueName[i]).ToString());
            }
            softKey.Close();
        }
        public void DeleteResultKey()
        {
            try
            {
                KeyLog.dbgPrint("clean  node EDIDContent,  EDIDResult  ");
                RegistryKey rootKey = Registry.CurrentUser.CreateSubKey(szEDIDUtilRoot);
                if (rootKey is null)
                {
                    return;
                }

                //remvoe resultKey and contentKey
                RegistryKey tgtKey1 = rootKey.OpenSubKey("EDIDContent");
                // Presence is tested first because DeleteSubKeyTree throws for a missing subkey,
                // and the opened handle is closed before the tree is deleted.
                if (tgtKey1 != null)
                {
                    tgtKey1.Close();
                    //delete content
                    rootKey.DeleteSubKeyTree("EDIDContent");
                }

                RegistryKey tgtKey2 = rootKey.OpenSubKey("EDIDResult");
                if (tgtKey2 != null)
                {
                    tgtKey2.Close();
                    //delete content
                    rootKey.DeleteSubKeyTree("EDIDResult");
                }
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint("DeleteResultKey(), " + e.ToString());
            }
        }

        /// <summary>
        /// Reads hor, ver and hz with ToString, so both string and numeric registry values parse.
        /// If any value is missing or not a number, the whole reading is discarded and resZero is
        /// returned, even when earlier fields parsed. CreateSubKey makes an empty key when none
        /// exists, which then fails at the first value.
        /// </summary>
        public ResInfor GetCurrentEDIDResult()
        {
            try
            {
                RegistryKey softKey = Registry.CurrentUser.CreateSubKey(szEDIDResult);
                if (softKey is null)
                {
                    return (resZero);
                }
                ResInfor res = new ResInfor();

                Object tmpEDIDValue = softKey.GetValue("hor");
                String value = tmpEDIDValue.ToString();
                res.hor = int.Parse(value);

                tmpEDIDValue = softKey.GetValue("ver");
                value = tmpEDIDValue.ToString();
                res.ver = int.Parse(value);

                tmpEDIDValue = softKey.GetValue("hz");
                value = tmpEDIDValue.ToString();
                res.hz = int.Parse(value);
                softKey.Close();

                return (res);
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint("GetCurrentEDIDResult(), " + e.ToString());
                return (resZero);
            }

        }

        public ResInfor GetEDIDData()
        {
            // get EDID 5 (iGetTimeMount) times and compare this five result , 
            // If the result (hor, ver, hz) of the fiest three times are the same , return hor ver hz
            // 
            // The result compared are the five result ,
            // If the hor, ver and hz are the same, count
            // Finally check the most count , and return the result
            int i, j;
            ResInfor[] getEDIDResult = new ResInfor[iGetTimeMount];

            for (i = 0; i < iGetTimeMount; i++)
                getEDIDResult[i] = new ResInfor();

            getEDIDResult[0] = new ResInfor();

            try
            {
                // get result from registry of fiveTimes
                for (i = 0; i < iGetTimeMount; i++)
                {
                    KeyLog.dbgPrint("=================================");
                    KeyLog.dbgPrint("Try to get the EDID data , try count:"+(i+1));
                    //execute EID.exe 10 times for the ensure the result will be written
                    int tryCount = 0;
                    // Up to ten GetEdid.exe runs per round, stopping early once SuccessGetEDID
                    // sees a nonzero hor. After ten failures the round still reads whatever
                    // EDIDResult holds.
                    while (tryCount < 10)
                    {
                        // Retries the launch every 2 s with no limit, killing one GetEdid process
                        // between attempts.
                        while (exeEDIDproc() == false)
                        {
                            Thread.Sleep(2000);
                            KillEDIDProcess();
                        }

                        // while the GetEdid.exe is not finished, wait
                        Process[] p = null;
                        // Polls the process list with no pause or time limit until no process
                        // named GetEdid is left, whoever started it.
                        do
                        {
                            p = System.Diagnostics.Process.GetProcessesByName("GetEdid");
                        }
                        while (p.Length != 0);

                        dumpRegKeyValue(szEDIDResult);
                        dumpRegKeyValue(szEDIDContent);

                        // check EDID success or not?
                        if (SuccessGetEDID() == true)
                            break;
                        tryCount++;
                        KeyLog.dbgPrint("the EDID get failed , reget again tryCount "+ tryCount);
                    }

                    // get result from registry of fiveTimes
                    getEDIDResult[i] = GetCurrentEDIDResult();

                    // if result[0] is not 0 and result[0] == result[1] == result[2]
                    // stop and retrun result[0]
                    if (i == 2 && 
                        (getEDIDResult[0].hor != 0 && getEDIDResult[0].hor == getEDIDResult[1].hor
                        && getEDIDResult[0].ver == getEDIDResult[1].ver
                        && getEDIDResult[0].hz == getEDIDResult[1].hz
                        && getEDIDResult[2].hor == getEDIDResult[1].hor
                        && getEDIDResult[2].ver == getEDIDResult[1].ver
                        && getEDIDResult[2].hz == getEDIDResult[1].hz))
                    {
                        // Example: three readings of 1440x900 at 60 Hz end here and skip rounds
                        // four and five and the vote. Two at 60 Hz followed by one at 75 Hz go on
                        // to all five rounds.
                        KeyLog.dbgPrint("the first three result is the same");
                        DeleteResultKey();
                        return getEDIDResult[0];
                    }
                }
                KeyLog.dbgPrint("get the 5 edid data :");

                for (i = 0; i < iGetTimeMount; i++)
                    KeyLog.dbgPrint(i + " " + getEDIDResult[i].hor + "x" + getEDIDResult[i].ver + "with" + getEDIDResult[i].hz + "hz");

                // count most appeared result 
                // initial result baskets
                MyBasket[] resultBar = new MyBasket[iGetTimeMount];
                for (i = 0; i < iGetTimeMount; i++)
                    resultBar[i] = new MyBasket();

                // initial variable 
                int resultBarIndex = 1;
                resultBar[0].count = 1;
                resultBar[0].resValue = getEDIDResult[0];

                // sort result
                for (i = 1; i < iGetTimeMount; i++)
                {
                    bool bExist = false;
                    for (j = 0; j < resultBarIndex; j++)
                    {
                        if (getEDIDResult[i].hor == resultBar[j].resValue.hor    // exist in resultBar
                            && getEDIDResult[i].ver == resultBar[j].resValue.ver
                            && getEDIDResult[i].hz == resultBar[j].resValue.hz)
                        {
                            bExist = true;
                            break;
                        }
                    }

                    // j is left at the matching bucket because the inner loop breaks on a match.
                    // Example: readings A, A, B, B and 0x0 at 0 Hz give buckets A:2, B:2 and
                    // zero:1, and buckets 3 and 4 stay at count 0.
                    if (bExist) // the data is exist in resultBar array, reSortResult
                        resultBar[j].count++;
                    else
                    {
                        resultBar[resultBarIndex].resValue = getEDIDResult[i];
                        resultBar[resultBarIndex].count = 1;
                        resultBarIndex++;
                    }
                }

                // remove the result in registry and detect the result big one is
                DeleteResultKey();

                // get the most appeared mode (maxCountIndex)                
                int maxCount = -1;
                // Picks the first bucket with the highest count among those with a nonzero hor.
                // maxCountIndex2 keeps the last later bucket whose count equals the current
                // maximum and is cleared when a higher count appears. This equality test does not
                // check hor, so a zero bucket can be the tie partner.
                int maxCountIndex = -1;
                int maxCountIndex2 = -1;
                for (i = 0; i < resultBar.Length; i++)
                {
                    if (resultBar[i].count > maxCount && resultBar[i].resValue.hor!=0)
                    {
                        maxCount = resultBar[i].count;
                        maxCountIndex = i;
                        maxCountIndex2 = -1;
                    }
                    else if (resultBar[i].count == maxCount)
                        maxCountIndex2 = i;
                }

                // On a tie the first bucket wins when it is at least as wide and as tall as the
                // partner; otherwise the partner wins. Example: 1440x900 and 1280x1024 seen twice
                // each give 1280x1024, since 900 < 1024, while 1440x900 tied with 0x0 keeps
                // 1440x900.
                if (maxCountIndex2 == -1)
                    return resultBar[maxCountIndex].resValue;
                else  // equal
                {
                    // compare resultBar[maxCountIndex] and resultBar[maxCountIndex2] for result
                    if (resultBar[maxCountIndex].resValue.hor >= resultBar[maxCountIndex2].resValue.hor &&
                        resultBar[maxCountIndex].resValue.ver >= resultBar[maxCountIndex2].resValue.ver)
                        return (resultBar[maxCountIndex].resValue);
                    else
                        return (resultBar[maxCountIndex2].resValue);
                }
            }
            catch (Exception e)
            {
                // Any exception during the rounds or the vote leaves the result keys cleared and
                // yields resZero.
                DeleteResultKey();
                KeyLog.dbgPrint("GetMostAppearEDIDData find final data excep, return 0,0,0" + e.ToString());
                return (resZero);
            }
        }


        /// <summary>
        /// Three stages, each falling through to the next on failure. The method returns early only
        /// after a confirmed EDID mode or when the adapter wait gives up, and exceptions are logged
        /// rather than passed to the thread.
        /// </summary>
        public void doWork()
        {
            try
            {                
                int tryAmount = 1;
                int i=0;

                KeyLog.getKey();
                KeyLog.dbgPrint("Program version : 1.0.0.14");
                KeyLog.dbgPrint("Try amount :" + tryAmount);

                // check VideoCard is ready
                KeyLog.dbgPrint("check if VideoCard is ready");
                // Polls every 2 s. checkEnd stops the run when tryAmount reaches 50, which comes
                // after 48 pauses (about 96 s), counting the first check as try 1.
                while (!checkVedioCardIsReady())
                {
                    tryAmount++;
                    if (checkEnd(tryAmount))
                        return;
                    Thread.Sleep(2000);
                    KeyLog.dbgPrint("Try amount :" + tryAmount);
                    KeyLog.dbgPrint("VideoCard is not ready");
                }
                KeyLog.dbgPrint("VideoCard is ready");


                // Get EDID resolution
                KeyLog.dbgPrint("check if program can get the EDID data");
                ResInfor res;
                res = GetEDIDData();
                int ver = res.ver;
                int hor = res.hor;
                int hz = res.hz;
                // A zero in any field, as resZero gives, skips straight to the fallback.
                if (0 != hor && 0 != ver && 0 != hz)
                {
                    KeyLog.dbgPrint(hor+"x"+ver+"with"+hz+"hz");
                    KeyLog.dbgPrint("use EDID setting");                    
                    // Up to ten attempts, 2 s apart, each with a new CResolution. setRes
                    // exceptions are not caught in this loop, so one ends the whole run in the
                    // outer catch and skips the fallback.
                    for ( i= 0; i < 10; i++)
                    {                        
                        KeyLog.dbgPrint("try to set the resolution " + hor + "x" + ver + " with " + hz+"hz");
                        KeyLog.dbgPrint("Try amount :" + (i+1));
                        Resolution.CResolution res2 = new Resolution.CResolution();                        
                        if (res2.setRes(hor, ver, hz) == true)
                        {
                            KeyLog.dbgPrint("End program time :" + DateTime.Now.ToString());                            
                            listResolution();
                            return;
                        }
                        Thread.Sleep(2000);
                    }
                }

                // Use Video Max Display setting to set 1440x900 or 1024x768
                KeyLog.dbgPrint("Use Video Max Display setting to set 1440x900 or 1024x768");
                int maxHor = 0;
                int verAtMaxHor = 0;               

                //List the resolution this Eng Max support
                {
                    DEVMODE vDevMode = new DEVMODE();
                    vDevMode.dmSize = (short)Marshal.SizeOf(vDevMode);
                    string name = @"\\.\DISPLAY1";
                    double rate = 0;
                    i = 0;
                    // record the max resolution value
                    while (0 != EnumDisplaySettings(name, i, ref vDevMode))
                    {
                        // Keeps the widest mode, and the tallest among equal widths: modes
                        // 1280x1024, 1440x900 and 1440x1050 give 1440x1050.
                        if (vDevMode.dmPelsWidth > maxHor)
                        {
                            maxHor = vDevMode.dmPelsWidth;
                            verAtMaxHor = vDevMode.dmPelsHeight;
                        }
                        else if (vDevMode.dmPelsWidth == maxHor)
                        {
                            if (vDevMode.dmPelsHeight > verAtMaxHor)
                                verAtMaxHor = vDevMode.dmPelsHeight;
                        }
                        i++;
                    }

                    // print out the detail
                    KeyLog.dbgPrint("get Max display setting :" + maxHor + "x" + verAtMaxHor);

                    // print all Supported Mode
                    listResolution();

                    // With no modes enumerated both values stay 0, and 0.0/0 is NaN, which fails
                    // the test below and leads to doNormal. Example: 1680x1050 gives 1.6 and tries
                    // 1440x900, while 1280x1024 gives 1.25 and tries 1024x768.
                    rate = ((double)maxHor / verAtMaxHor);

                    // check the 8x5 or 4x3 rate
                    if (rate > 1.5) // 8x5
                    {
                        KeyLog.dbgPrint("try to set 1440x900 75hz");
                        Resolution.CResolution res2 = new Resolution.CResolution();
                        // As in doNormal, success is read back from the current mode, width and
                        // height only. The marker file is written only on a match, and a mismatch
                        // falls back to 1024x768.
                        res2.setRes(1440, 900, 75);

                        res2.detectCurrent();
                        if (res2.currentWidth() == 1440 && res2.currentHeight() == 900)
                        {
                            doWide();
                            KeyLog.dbgPrint("end to set 1440x900 75hz  success");
                        }
                        else
                        {
                            KeyLog.dbgPrint("end to set 1440x900 75hz, failed");
                            doNormal();
                        }
                    }
                    else
                    {
                        doNormal();
                    }
                }
            }
            catch (Exception e)
            {
                KeyLog.dbgPrint(e.ToString());
            }

            // the end
            KeyLog.dbgPrint("End program time :" + DateTime.Now.ToString());

        }

        /// <summary>
        /// Ends the run only when count equals exactly 50, logging the end time and closing the log
        /// key first.
        /// </summary>
        public bool checkEnd(int count)
        {
            if (count == 50)
            {
                KeyLog.dbgPrint("End program time :" + DateTime.Now.ToString());
                KeyLog.closeKey();
                return true;
            }
            return false;
        }
        /// <summary>
        /// doWork runs on a new thread, which is a foreground thread by default, so the process
        /// stays alive after Main returns until doWork finishes.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Program g = new Program();

            Thread th = new Thread(g.doWork);
            th.Start();
        }
    }
}
