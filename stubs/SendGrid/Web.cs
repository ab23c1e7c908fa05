// Stand-in for the "Web" transport of the older SendGrid API (new Web(NetworkCredential).Deliver),
// written from this program's calls; it hands the message on to the served SendGrid 9 client.
using System;
using System.Linq;
using System.Net;
using SendGrid.Helpers.Mail;

namespace SendGrid
{
    public class Web
    {
        private readonly NetworkCredential _credential;

        public Web(NetworkCredential credential)
        {
            _credential = credential;
        }

        /// <summary>
        /// Sends the message through the SendGrid v3 mail API, with the credential's password as the
        /// API key (a Bearer token), and waits for the answer; a refused message throws.
        /// </summary>
        public void Deliver(SendGridMessage message)
        {
            var mail = new Helpers.Mail.SendGridMessage
            {
                From = ToEmailAddress(message.From),
                Subject = message.Subject,
                PlainTextContent = message.Text
            };
            mail.AddTos(message.To.Select(ToEmailAddress).ToList());

            var client = new SendGridClient(_credential.Password);
            var response = client.SendEmailAsync(mail).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException($"SendGrid refused the message: {(int)response.StatusCode} {response.Body.ReadAsStringAsync().GetAwaiter().GetResult()}");
            }
        }

        private static EmailAddress ToEmailAddress(System.Net.Mail.MailAddress address)
        {
            return new EmailAddress(address.Address, address.DisplayName);
        }
    }
}
