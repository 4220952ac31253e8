/*
 * Checks the logger's line format, continuous mode and its error reporting, and switching between
 * a dated daily file and the plain path. Each test takes its own named instance and a file in a
 * new temp directory, so the tests share no logger and no file.
 */
using System;
using System.Globalization;
using System.IO;
using JALVIRIO.Utilities;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        private static Logger NewLogger(out string path)
        {
            // The directory does not exist yet, so the first write has to create it.
            path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "test.log");
            Logger logger = Logger.GetInstance(Guid.NewGuid().ToString());
            logger.OutputPath = path;
            return logger;
        }

        [Fact]
        public void WritesTimestampedIndentedLinesAndBoxedErrors()
        {
            string path;
            Logger logger = NewLogger(out path);

            logger.WriteLine("hello", 1);
            logger.WriteErrorLine("it failed", new InvalidOperationException("boom"));

            string[] lines = File.ReadAllLines(path);
            // The first 29 characters must parse as an RFC 1123 time; a value in this format is
            // exactly 29 characters long. ParseExact throws otherwise.
            DateTime.ParseExact(lines[0].Substring(0, 29), "R", CultureInfo.InvariantCulture);
            // Indent level 1 shows as extra spaces between the dash and the text.
            Assert.Equal(" -     hello", lines[0].Substring(29));
            Assert.Contains("  * ERROR: it failed", lines);
            Assert.Contains("  * Exception: boom", lines);
        }

        [Fact]
        public void ContinuousModeSetAfterThePathWritesAndAWriteWithNoPathIsOnlyReported()
        {
            string path;
            Logger logger = NewLogger(out path);
            logger.WriteLine("before");
            logger.IsContinuous = true;
            logger.WriteLine("continuous line");
            // The file is read only after Dispose, so the continuous line must be on disk by then.
            logger.Dispose();
            Assert.Contains("continuous line", File.ReadAllText(path));

            int errors = 0;
            logger.InternalLoggingError += (s, e) => errors++;
            logger.OutputPath = null;
            logger.WriteLine("lost");
            // Clearing the path and then writing raise InternalLoggingError twice between them.
            Assert.Equal(2, errors);
        }

        [Fact]
        public void DailyIncrementMovesToTheDatedFileAndNoneMovesBack()
        {
            string path;
            Logger logger = NewLogger(out path);
            // The dated name adds the UTC date in yyyy-MM-dd form after the base name, in the same
            // directory.
            string dated = Path.Combine(Path.GetDirectoryName(path), "test_" + DateTime.UtcNow.ToString("yyyy-MM-dd") + ".log");
            try
            {
                logger.FileIncrement = Logger.FileIncrements.Daily;
                logger.WriteLine("dated line");

                Assert.Equal(dated, logger.OutputPath);
                Assert.Contains("dated line", File.ReadAllText(dated));

                // Switching back to NONE must return the output to the original path.
                logger.FileIncrement = Logger.FileIncrements.NONE;
                logger.WriteLine("plain line");

                Assert.Equal(path, logger.OutputPath);
                Assert.Contains("plain line", File.ReadAllText(path));
            }
            finally
            {
                logger.Dispose();
            }
        }
    }
}
