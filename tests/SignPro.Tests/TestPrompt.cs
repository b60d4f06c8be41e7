using System.Collections.Generic;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.Services.Helpers;
using System.Security;

namespace SignPro.Tests
{
    /// <summary>
    /// Stands for the user at the services' popups: gives the passwords it was handed, in turn
    /// (null, a cancel, once they run out), and keeps the messages it was shown.
    /// </summary>
    internal sealed class TestPrompt : IUserPrompt
    {
        private readonly Queue<string> _passwords;

        public TestPrompt(params string[] passwords)
        {
            _passwords = new Queue<string>(passwords);
        }

        public int PasswordRequests { get; private set; }

        public List<string> Messages { get; } = new List<string>();

        public SecureString AskPassword(string message)
        {
            PasswordRequests++;
            return _passwords.Count == 0 ? null : SecureStringHelper.StringToSecureString(_passwords.Dequeue());
        }

        public void ShowMessage(string title, string message) => Messages.Add(message);
    }
}
