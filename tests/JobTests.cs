/*
 * Drives the resolution program end to end under xUnit. Most tests first build a fresh temporary
 * working directory with GetEdid.exe, optionally edid.bin, and display-mode text files, then run
 * Program, CResolution or KeyLog. They then check the current mode read back through a new
 * CResolution, the registry log and result keys, and the marker file. The current directory is
 * process-wide, so the relative files each test reads depend on the last workIn call.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Resolution;
using Xunit;

namespace SetResolution.Tests
{
    /// <summary>
    /// The jobs of ../shared/JOBS.md, run on the display and GetEdid.exe stand-ins.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The directory holding the test assembly, from which GetEdid.exe and edid.bin are copied.
        /// </summary>
        static readonly string outDir = Path.GetDirectoryName(typeof(JobTests).Assembly.Location);
        /// <summary>
        /// Rooted without a drive, so it points at the current drive's root, not into the temporary
        /// directory.
        /// </summary>
        const string marker = @"\OEM\acerwide.dat";

        // A fresh working directory with GetEdid.exe, the sample EDID (1920x1080@60) when edid is
        // true, and these display modes, the current one ending in " *" (no file when null).
        static void workIn(bool edid, string modes)
        {
            // A random name gives each call an empty directory, so files from an earlier call
            // never leak in.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(outDir, "GetEdid.exe"), Path.Combine(dir, "GetEdid.exe"));
            if (edid)
                File.Copy(Path.Combine(outDir, "edid.bin"), Path.Combine(dir, "edid.bin"));
            if (modes != null)
                File.WriteAllText(Path.Combine(dir, "display-modes.txt"), modes);
            // From here on, relative file names used by Program and CResolution resolve inside
            // this directory.
            Environment.CurrentDirectory = dir;
        }

        static void assertMode(int hor, int ver, int hz)
        {
            CResolution res = new CResolution();
            res.detectCurrent();
            // After a failed detectCurrent each getter gives -1, as the last test shows.
            Assert.Equal(new[] { hor, ver, hz }, new[] { res.currentWidth(), res.currentHeight(), res.currentFQ() });
        }

        [Fact]
        public void logStartsAfreshAndNumbersEachLine()
        {
            // A value left by an earlier run, to show that getKey clears it.
            Registry.CurrentUser.CreateSubKey(@"Software\AlririoUtil\SetResolution").SetValue("0042", "old run");
            KeyLog.getKey();
            KeyLog.dbgPrint("one");
            KeyLog.dbgPrint("two");
            Assert.Null(KeyLog.logKey.GetValue("0042"));
            // getKey writes the start stamp as 0001, so dbgPrint lines are numbered from 0002.
            Assert.StartsWith("Start Program Time ", (string)KeyLog.logKey.GetValue("0001"));
            Assert.Equal("one", KeyLog.logKey.GetValue("0002"));
            Assert.Equal("two", KeyLog.logKey.GetValue("0003"));
        }

        [Fact]
        public void cardNotReadyWithoutModesAndTheRunEndsAtTheFiftiethCheck()
        {
            workIn(false, null);
            Program p = new Program();
            Assert.False(p.checkVedioCardIsReady());
            // The same Program reports ready once the directory has a modes file.
            workIn(false, "800x600@60 *\n");
            Assert.True(p.checkVedioCardIsReady());
            // Fifty checks is the limit: 49 keeps the run going, 50 ends it.
            Assert.False(p.checkEnd(49));
            Assert.True(p.checkEnd(50));
        }

        [Fact]
        public void doWorkSetsTheMonitorsPreferredModeAndKeepsLogging()
        {
            // The EDID's preferred 1920x1080@60 is offered, so it is set directly.
            workIn(true, "1024x768@75\n1920x1080@60\n800x600@60 *\n");
            Program p = new Program();
            p.doWork();
            assertMode(1920, 1080, 60);
            // doWork removes both EDID registry keys before it finishes.
            Assert.Null(Registry.CurrentUser.OpenSubKey(p.szEDIDResult));
            Assert.Null(Registry.CurrentUser.OpenSubKey(p.szEDIDContent));

            var log = KeyLog.logKey.GetValueNames().OrderBy(n => n).Select(n => (string)KeyLog.logKey.GetValue(n)).ToList();
            // Keeps the entries from the cleanup line onward, to prove logging continues after the
            // keys are removed.
            var afterClean = log.Skip(log.FindIndex(l => l.StartsWith("clean  node"))).ToList();
            Assert.Contains("1920x1080with60hz", afterClean);
            Assert.Contains("800x600\tBits: 32\thzuency:60", afterClean);
            Assert.Contains(afterClean, l => l.StartsWith("End program time :"));
        }

        [Fact]
        public void modeTheCardLacksFallsBackToWide()
        {
            // The card lacks 1920x1080, so doWork picks the wide 1440x900@75 and creates the
            // marker.
            workIn(true, "1024x768@75\n1440x900@75\n1680x1050@60\n800x600@60 *\n");
            new Program().doWork();
            assertMode(1440, 900, 75);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void withoutEdidTheNormalModeIsSet()
        {
            // a 4:3 card, with a marker left from before
            workIn(false, "1024x768@75\n1280x1024@60\n800x600@60 *\n");
            // A leftover marker that doWork must delete when it sets the normal mode.
            File.WriteAllText(marker, "");
            new Program().doWork();
            assertMode(1024, 768, 75);
            Assert.False(File.Exists(marker));

            // a wide card that lacks 1440x900
            workIn(false, "1024x768@75\n1680x1050@60\n800x600@60 *\n");
            // Without 1440x900 on offer, the normal 1024x768@75 is set again.
            new Program().doWork();
            assertMode(1024, 768, 75);
        }

        [Fact]
        public void setResOnANamedDisplayAppliesOnlyOfferedModesThere()
        {
            workIn(false, "1024x768@75\n1280x1024@60\n800x600@60 *\n");
            // setRes on \\.\DISPLAY2 reads and rewrites this file rather than display-modes.txt.
            File.WriteAllText("display-modes-DISPLAY2.txt", "1024x768@75\n1280x1024@60 *\n");
            CResolution res = new CResolution();
            Assert.True(res.setRes(@"\\.\DISPLAY2", 1024, 768, 75));
            // The set mode now carries the current mark, on the first line.
            Assert.StartsWith("1024x768@75 *", File.ReadAllText("display-modes-DISPLAY2.txt"));
            // The default display keeps its own current mode.
            assertMode(800, 600, 60);
            // A mode absent from that display's list is refused.
            Assert.False(res.setRes(@"\\.\DISPLAY2", 1920, 1080, 60));
        }

        [Fact]
        public void detailTimingNeedsTheResultFile()
        {
            workIn(true, null);
            Program p = new Program();
            Assert.False(p.GetDetailTiming("missing.txt"));
            Assert.True(p.GetDetailTiming("edid.bin"));
        }

        [Fact]
        public void shortPathOfAnExistingFileIsItsPath()
        {
            workIn(true, null);
            string path = Path.Combine(Environment.CurrentDirectory, "edid.bin");
            Assert.Equal(path, new Program().ToShortPathName(path));
        }

        [Fact]
        public void edidResultCountsOnlyANonZeroStringReading()
        {
            Program p = new Program();
            // Clears any result key left from another test.
            p.DeleteResultKey();
            Assert.False(p.SuccessGetEDID());

            RegistryKey result = Registry.CurrentUser.CreateSubKey(p.szEDIDResult);
            // A string "0" and a DWord 1920 both fail; only a nonzero string reading counts.
            result.SetValue("hor", "0");
            Assert.False(p.SuccessGetEDID());
            result.SetValue("hor", 1920, RegistryValueKind.DWord);
            Assert.False(p.SuccessGetEDID());

            result.SetValue("hor", "1920");
            // One unparsable field zeroes all three: hor 1920, ver "wide", hz 60 give 0, 0, 0.
            result.SetValue("ver", "wide");
            result.SetValue("hz", "60");
            ResInfor res = p.GetCurrentEDIDResult();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { res.hor, res.ver, res.hz });
        }

        [Fact]
        public void withoutACurrentModeTheDisplayCannotBeRead()
        {
            // No line ends in " *", so there is no current mode to read.
            workIn(false, "1024x768@75\n");
            CResolution res = new CResolution();
            Exception e = Assert.ThrowsAny<Exception>(() => res.setRes(1024, 768, 75));
            Assert.StartsWith("can't Enum Display Settings , LastError = ", e.Message);
            Assert.ThrowsAny<Exception>(() => res.detectCurrent());
            Assert.Equal(new[] { -1, -1, -1 }, new[] { res.currentWidth(), res.currentHeight(), res.currentFQ() });
        }
    }
}
