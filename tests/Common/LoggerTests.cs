/*
 * Checks the static Logger with a file listener. With the level at Warning, verbose and info lines
 * are dropped while warnings and errors are written, and the Start deletion mode discards the
 * file's earlier content.
 */
using System.Diagnostics;
using System.IO;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Xunit;

namespace Lantevex.QuataTor.Tests.Common
{
    public class LoggerTests
    {
        [Fact]
        public void WritesOnlyUpToTheLevelAndStartModeResetsTheFile()
        {
            // A folder of its own: once it is gone, later log lines of other tests are dropped, not written to /tmp.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string file = Path.Combine(dir, "test.log");
            File.WriteAllText(file, "old run\n");
            // The level is static, so the previous value is kept here and restored in finally for
            // later tests.
            TraceLevel level = Logger.LogLevel;
            try
            {
                Logger.AddListener(new FileLogListener(file, DeletionMode.Start));
                Logger.LogLevel = TraceLevel.Warning;

                Logger.Verbose("verbose {0}", 1);
                Logger.Info("info {0}", 2);
                Logger.Warn("warn {0} {1}", new IOException("disk"), 3, "x");
                // No arguments are given, so "{0}" stays in the written line as it is.
                Logger.Error("error {0}");

                string log = File.ReadAllText(file);
                Assert.DoesNotContain("old run", log);
                Assert.DoesNotContain("verbose 1", log);
                Assert.DoesNotContain("info 2", log);
                Assert.Contains("warn 3 x", log);
                Assert.Contains("disk", log);
                Assert.Contains("error {0}", log);
            }
            finally
            {
                Logger.LogLevel = level;
                Directory.Delete(dir, true);
            }
        }
    }
}
