/*
 * Writes debug messages to the console and to numbered registry values in a key that is wiped and
 * recreated on first use, so each run keeps only its own lines. The first dbgPrint opens the key
 * through getKey, which logs a start line itself. That start line is stored as "0001" and the
 * caller's message as "0002".
 */
using System;
using Microsoft.Win32;

namespace SetResolution
{
    /// <summary>
    /// Logs each message as a numbered value under HKCU\Software\AlririoUtil\SetResolution and to
    /// the console. Errors are printed, never thrown.
    /// </summary>
    class KeyLog
    {
        /// <summary>
        /// Null until getKey succeeds; dbgPrint calls getKey whenever it is null.
        /// </summary>
        public static RegistryKey logKey = null;
        public static int logLineCount = 0;

        public static void dbgPrint(string msg)
        {
            try
            {
                if (logKey == null)
                    getKey();

                logLineCount++;

                if (logKey != null)
                    logKey.SetValue(logLineCount.ToString("0000"), msg);

                System.Console.WriteLine(msg);

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }

        }

        public static void getKey()
        {
            try
            {
                logLineCount = 0;
                RegistryKey softKey = Registry.CurrentUser.CreateSubKey("Software\\AlririoUtil");
                if (softKey is null)
                {
                    return;
                }

                RegistryKey tgtKey = softKey.OpenSubKey("SetResolution");
                // The subkey is deleted only when present, because DeleteSubKeyTree throws for a
                // missing subkey. It is the same key Program uses as szEDIDUtilRoot, so EDIDResult
                // and EDIDContent are removed with it.
                if (tgtKey != null)
                {
                    tgtKey.Close();
                    //delete content
                    softKey.DeleteSubKeyTree("SetResolution");
                }

                softKey.Close();

                logKey = Registry.CurrentUser.CreateSubKey("Software\\AlririoUtil\\SetResolution");
                dbgPrint("Start Program Time "+ DateTime.Now.ToString());
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }

        public static void closeKey()
        {
            try
            {
                if (logKey != null)
                    logKey.Close();              
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }
    }
}
