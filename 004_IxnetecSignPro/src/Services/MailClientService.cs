using System.ComponentModel;
using System.IO;
using Ixnetec.SignPro.Exceptions;
using Ixnetec.SignPro.Services.Sharing;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// Opens a draft in the system's mail client, as an .eml file written by WindowsMailService, with
    /// the attached PDF file.
    /// </summary>
    public class MailClientService : IMailClientService
    {
        private readonly WindowsMailService _mailService = new WindowsMailService();
        private string _attachmentPath;

        public void Attach(string path)
        {
            _attachmentPath = path;
        }

        /// <summary>
        /// Throws NoMailClientException when no program opens the draft.
        /// </summary>
        public void CreateMail(string subject, string body)
        {
            try
            {
                _mailService.SendEmail(_attachmentPath, Path.GetFileName(_attachmentPath), subject, body);
            }
            catch (Win32Exception)
            {
                throw new NoMailClientException();
            }
        }
    }
}
