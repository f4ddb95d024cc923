using System;
using System.IO;
using Xunit;
using ZalleVo;

namespace Tests
{
    public class ZalleVoTests
    {
        [Fact]
        public void XmlLoggerWritesAndReadsItsLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zv_" + Guid.NewGuid().ToString("N"));
            var log = new Logutilities.LPXmlLogger(Path.Combine(dir, "app.xml"), true, false);
            log.WriteEntry("hello");
            log.WriteLog();
            var again = new Logutilities.LPXmlLogger(Path.Combine(dir, "app.xml"), true, false);
            Assert.Equal("hello", again.Log.Log[0].Message);
        }
    }
}
