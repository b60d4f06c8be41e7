/*
 * Two checks on services with effects outside the process. MailClientService is expected to throw
 * NoMailClientException when no program can open the mail draft. FileLogger is expected to keep to
 * its Level and to let another reader open the log file while the logger is still undisposed.
 */
using System;
using System.IO;
using Ixnetec.SignPro.Exceptions;
using Ixnetec.SignPro.Services;
using Xunit;

namespace SignPro.Tests
{
    public class MailAndLogTests
    {
        private readonly string _folder;

        public MailAndLogTests()
        {
            _folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.Isolate(), "mail-log-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// No program opens .eml files: Mono looks for one (xdg-open and the like) on a search path
        /// that here holds only an empty folder, whatever the machine has installed.
        /// </summary>
        [Fact]
        public void SharingWithoutAMailClientIsReported()
        {
            string path = Path.Combine(_folder, "contract.pdf");
            File.WriteAllText(path, "%PDF-1.4");
            var service = new MailClientService();
            string searchPath = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide, so it is swapped for an empty folder only for the call and put
            // back in the finally block for the other tests.
            Environment.SetEnvironmentVariable("PATH", Directory.CreateDirectory(Path.Combine(_folder, "no-programs")).FullName);

            try
            {
                service.Attach(path);

                // The file is attached first; CreateMail with two nulls is the call expected to
                // throw.
                Assert.Throws<NoMailClientException>(() => service.CreateMail(null, null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", searchPath);
            }
        }

        [Fact]
        public void TheLogIsReadableWhileItIsWrittenAndKeepsToItsLevel()
        {
            using (var logger = new FileLogger(Path.Combine(_folder, "SignPro.log")) { Level = LogLevel.Warning })
            {
                // Information is below the Warning level set above, so "started" must not reach
                // the file, while the error and its exception message must.
                logger.Information("started");
                logger.Error(new InvalidOperationException("no signature"), "Signing failed");

                // As the enterprise API opens it to upload it.
                using (var reader = new StreamReader(new FileStream(logger.LogFileAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.Write)))
                {
                    // The reader opens with FileShare.Write so that it can share the file the
                    // logger writes; ReadToEnd runs before the logger is disposed.
                    string log = reader.ReadToEnd();
                    Assert.DoesNotContain("started", log);
                    Assert.Contains("ERROR Signing failed", log);
                    Assert.Contains("no signature", log);
                }
            }
        }
    }
}
