using Microsoft.Win32;
using Xunit;

namespace SetResolution.Tests
{
    /// <summary>
    /// The jobs of ../shared/JOBS.md, as the program runs them.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void logStartsAfreshAndNumbersEachLine()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\AlririoUtil\SetResolution").SetValue("0042", "old run");
            KeyLog.getKey();
            KeyLog.dbgPrint("one");
            KeyLog.dbgPrint("two");
            Assert.Null(KeyLog.logKey.GetValue("0042"));
            Assert.StartsWith("Start Program Time ", (string)KeyLog.logKey.GetValue("0001"));
            Assert.Equal("one", KeyLog.logKey.GetValue("0002"));
            Assert.Equal("two", KeyLog.logKey.GetValue("0003"));
        }
    }
}
