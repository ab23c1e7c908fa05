// Stand-in for the message of the older SendGrid API (SendGrid.SendGridMessage), written from this
// program's calls: From, Subject, Text and AddTo.
using System.Collections.Generic;
using System.Net.Mail;

namespace SendGrid
{
    public class SendGridMessage
    {
        private readonly List<MailAddress> _to = new List<MailAddress>();

        public MailAddress From { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Plain-text body.
        /// </summary>
        public string Text { get; set; }

        internal IReadOnlyList<MailAddress> To => _to;

        /// <summary>
        /// Adds one recipient, given as "address" or "Name &lt;address&gt;".
        /// </summary>
        public void AddTo(string address)
        {
            _to.Add(new MailAddress(address));
        }
    }
}
