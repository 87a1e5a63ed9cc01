// Stand-in for the Exchange Web Services client and its Exchange server, which can't be had here.
// Only the members that HRMSEmailService calls. Nothing goes over a network: SendAndSaveCopy
// writes each message as a real .eml file (via System.Net.Mail's pickup directory) into the
// folder that the environment variable EXCHANGE_STANDIN_DIR names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        /// <summary>The mailbox that AutodiscoverUrl was given; the stand-in sends as it.</summary>
        internal string Mailbox { get; private set; }

        public void AutodiscoverUrl(string emailAddress)
        {
            Mailbox = new MailAddress(emailAddress).Address;
        }
    }

    public class EmailMessage
    {
        private readonly ExchangeService service;

        public EmailMessage(ExchangeService service)
        {
            this.service = service;
            ToRecipients = new List<string>();
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> ToRecipients { get; private set; }

        /// <summary>Saves the draft; the stand-in keeps no drafts folder.</summary>
        public void Save()
        {
        }

        public void SendAndSaveCopy()
        {
            string folder = Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_DIR");
            if (string.IsNullOrEmpty(folder) || service.Mailbox == null)
                throw new InvalidOperationException("EXCHANGE_STANDIN_DIR and AutodiscoverUrl are needed to send");
            Directory.CreateDirectory(folder);
            using (MailMessage message = new MailMessage())
            using (SmtpClient pickup = new SmtpClient())
            {
                message.From = new MailAddress(service.Mailbox);
                foreach (string recipient in ToRecipients) message.To.Add(recipient);
                message.Subject = Subject;
                message.Body = Body;
                message.IsBodyHtml = true;
                pickup.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                pickup.PickupDirectoryLocation = Path.GetFullPath(folder);
                pickup.Send(message);
            }
        }
    }
}
