/*
 * Sends batches of NLog events as one plain-text email through SendGrid. The single-event overload
 * wraps its event in an array and passes it to the array overload. That overload renders the
 * subject and recipients from the first event and builds a body from the header, every event's
 * layout and the footer, then delivers it. Each event's continuation then receives either null or
 * the delivery exception, so NLog learns the outcome of every event in the batch.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using SendGrid;

namespace Welnevel.Ted.Editor
{
    [Target("SendGrid")]
    public sealed class SendGridTarget : TargetWithLayoutHeaderAndFooter
    {
        /// <summary>
        /// Rendered once per batch, against the first event only.
        /// </summary>
        [RequiredParameter]
        [DefaultValue("Log: ${machinename}")]
        public Layout Subject { get; set; }

        /// <summary>
        /// Rendered from the first event and split on ';', so a value with two entries yields two
        /// To recipients.
        /// </summary>
        [RequiredParameter]
        public Layout Recipients { get; set; }

        /// <summary>
        /// Affects only the line breaks after the header and around the footer, not the separators
        /// between events.
        /// </summary>
        [DefaultValue(true)]
        public bool AddNewLines { get; set; }

        protected override void Write(AsyncLogEventInfo logEvent)
        {
            Write(new[] { logEvent });
        }

        protected override void Write(AsyncLogEventInfo[] logEvents)
        {
            // An empty batch returns before logEvents[0] is read.
            if (logEvents.Length == 0)
            {
                return;
            }

            string subject = Subject.Render(logEvents[0].LogEvent);
            string body = RenderMessageBody(logEvents);
            string toRecipients = Recipients.Render(logEvents[0].LogEvent);

            try
            {
                SendMailRequest(subject, body, toRecipients);
            }
            catch (Exception ex)
            {
                // A failed send reports the same exception to every event, and the success
                // continuations are skipped.
                foreach (var ev in logEvents)
                {
                    ev.Continuation(ex);
                }

                return;
            }

            foreach (var ev in logEvents)
            {
                ev.Continuation(null);
            }
        }

        private void SendMailRequest(string subject, string body, string recipients)
        {
            SendGridMessage myMessage = CreateSendGridMessage(subject, body, recipients);

            var user = "SENDGRID_USER";
            var key = "SENDGRID_PASSWORD";

            // A new transport is built for each batch.
            var credentials = new NetworkCredential(user, key);
            var transportWeb = new Web(credentials);
            transportWeb.Deliver(myMessage);
        }

        private SendGridMessage CreateSendGridMessage(string subject, string body, string recipients)
        {
            SendGridMessage myMessage = new SendGridMessage();

            myMessage.From = new MailAddress(
                "noreply@mailer.example",
                "TED");
            myMessage.Subject = subject;
            myMessage.Text = body;

            // Each piece between ';' is added as one To recipient, without trimming.
            foreach (var item in recipients.Split(';'))
            {
                myMessage.AddTo(item);
            }

            return myMessage;
        }

        private string RenderMessageBody(AsyncLogEventInfo[] logEvents)
        {

            var builder = new System.Text.StringBuilder();

            if (Header != null)
            {
                // The header and footer render against the first event, as the subject does.
                builder.Append(Header.Render(logEvents[0].LogEvent));
                if (AddNewLines)
                {
                    builder.Append(Environment.NewLine);
                }
            }

            for (int i = 0; i < logEvents.Length; ++i)
            {
                var ev = logEvents[i];
                builder.Append(Layout.Render(ev.LogEvent));
                // Separators go only between events, so a batch of three gets two separators and a
                // single event gets none.
                if (i != logEvents.Length - 1)
                {
                    // AppendLine after a NewLine gives two line breaks on each side of the dashed
                    // rule.
                    builder.AppendLine(Environment.NewLine);
                    builder.AppendLine("#####-----------------------------------------------------");
                    builder.AppendLine(Environment.NewLine);
                }
            }

            if (Footer != null)
            {
                if (AddNewLines)
                {
                    // Same doubled break as the separators, placed before the footer.
                    builder.AppendLine(Environment.NewLine);
                }

                builder.Append(Footer.Render(logEvents[0].LogEvent));
                if (AddNewLines)
                {
                    builder.Append(Environment.NewLine);
                }
            }

            return builder.ToString();
        }
    }
}
