/*
 * Writes a MailMessage to a file in MIME form without sending it, using reflection to reach a
 * non-public writer type and the message's non-public Send method in the SmtpClient assembly. When
 * requested, an "X-Unsent: 1" header line is written first. If the writer type, its constructor or
 * Close cannot be found, the file holds only that optional header line, or is empty.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;

namespace Ixnetec.SignPro.Extensions
{
    /// <summary>
    /// MailMessage Extensions
    /// </summary>
    static class MailMessageExtensions
    {
        public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
        {
            // FileMode.Create overwrites any existing file of that name.
            using (var filestream = File.Open(filename, FileMode.Create))
            {
                if (addUnsentHeader)
                {
                    var binaryWriter = new BinaryWriter(filestream);
                    // Write(byte[]) emits the raw bytes with no length prefix, so the header is
                    // plain text ahead of the message.
                    binaryWriter.Write(Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }

                var assembly = typeof(SmtpClient).Assembly;
                var mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");

                var mailWriterContructor = mailWriterType?.GetConstructor(
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new[] { typeof(Stream) },
                    null);

                var mailWriter = mailWriterContructor?.Invoke(new object[] { filestream });

                var sendMethod = typeof(MailMessage).GetMethod(
                    "Send",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (mailWriter != null)
                sendMethod?.Invoke(
                    message,
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new[] { mailWriter, true, true },
                    null);
                
                // Close runs while the using block still holds the file open.
                var closeMethod = mailWriter?.GetType().GetMethod("Close", BindingFlags.Instance | BindingFlags.NonPublic);
                if (closeMethod is null)
				{
                    return;
				}

                closeMethod.Invoke(mailWriter, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { }, null);
            }
        }
    }
}
