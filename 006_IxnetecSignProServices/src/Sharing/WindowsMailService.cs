using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Extensions;

namespace Ixnetec.SignPro.Services.Sharing
{
	/// <summary>
	/// A service that implements the required functionality for
	/// composing and sending e-mail messages with files contents.
	/// </summary>
	internal class WindowsMailService : IMailService<PdfDocument>
	{
		private const string FakeEmailSender = "noreply@mail.example";

		/// <summary>
		/// Sends the email.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="documentName">Name of the document.</param>
		public void SendEmail(
			PdfDocument document,
			string documentName)
		{
			// The PDF is written to a file with a unique name in the temp folder, so repeated
			// sends do not collide.
			var tempFilePath = $"{Path.GetTempPath()}{Guid.NewGuid()}.pdf";

			using (var stream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				if (stream.CanWrite && stream.CanSeek)
				{
					document.Save(stream, SaveFlags.Incremental, 0);
				}

				stream.Dispose();
			}

			SendEmail(tempFilePath, documentName, "", null);
		}

		/// <summary>
		/// Opens a draft with the file attached in the user's default mail client.
		/// </summary>
		/// <param name="filePath">The PDF file to attach.</param>
		/// <param name="documentName">The attachment's name.</param>
		/// <param name="subject">The subject of the email.</param>
		/// <param name="body">The body of the email.</param>
		internal void SendEmail(string filePath, string documentName, string subject, string body)
		{
			// MailMessage.Save needs a From address, so a placeholder is set and then removed from
			// the saved .eml text.
			var mailMessage = new MailMessage
			{
				From = new MailAddress(FakeEmailSender),
				Subject = subject,
				Body = body,
				IsBodyHtml = true
			};

			var attachment = new Attachment(filePath)
			{
				ContentType =
					new System.Net.Mime.ContentType(System.Net.Mime.MediaTypeNames.Application.Pdf),
				Name = documentName
			};

			mailMessage.Attachments.Add(attachment);

			var tempEmlPath = $"{Path.GetTempPath()}{Guid.NewGuid()}.eml";
			// Opens the .eml with its associated program, so the user's default mail client shows
			// the draft with the attachment.
			mailMessage.Save(tempEmlPath, true);
			// Releases the attached file, the user's own document.
			attachment.Dispose();
			mailMessage.Dispose();

			var text = File.ReadAllText(tempEmlPath);
			text = text.Replace(FakeEmailSender, "");
			File.WriteAllText(tempEmlPath, text);

			Process.Start(tempEmlPath);
		}
	}
}
