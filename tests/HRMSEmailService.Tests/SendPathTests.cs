/*
 * Runs the two send methods, SendEmail and SendEmailForExchangeServer, directly against three
 * pending queue rows. Each test checks every row's status and the messages that came out: the SMTP
 * server's Maildir for SendEmail, and .eml files in a folder for the Exchange path.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace HRMSEmailService.Tests
{
    /// <summary>The two send paths that a caller runs instead of the timer's.</summary>
    public class SendPathTests
    {
        /// <summary>
        /// Resets the queue and settings, then queues two good rows and one whose recipient has no
        /// @. The marker in each subject ties the sent messages to this run, since Mails searches
        /// the whole Maildir.
        /// </summary>
        private static string QueueThree(string marker)
        {
            TestServers.Reset();
            TestServers.Queue("p-a", "alice@example.com", "To Alice " + marker, "<p>Dear <b>Alice</b></p>");
            TestServers.Queue("p-b", "bob@example.com", "To Bob " + marker, "<p>Dear Bob</p>");
            TestServers.Queue("p-bad", "nobody", "Nowhere " + marker, "<p>x</p>");
            return marker;
        }

        [Fact]
        public void SendEmailSendsEveryGoodRowThroughOneSmtpClient()
        {
            // A fresh GUID without dashes, so messages left by earlier runs do not match.
            string marker = QueueThree(Guid.NewGuid().ToString("N"));

            new HRMSEmailService().SendEmail();

            Assert.Equal("Sent", TestServers.Status("p-a"));
            Assert.Equal("Sent", TestServers.Status("p-b"));
            Assert.Equal("Wrong Email Address", TestServers.Status("p-bad"));
            Assert.Contains("To: alice@example.com", Assert.Single(TestServers.Mails("To Alice " + marker)));
            Assert.Contains("<p>Dear Bob</p>", Assert.Single(TestServers.Mails("To Bob " + marker)));
        }

        [Fact]
        public void SendEmailForExchangeServerSendsEveryGoodRowThroughExchange()
        {
            string marker = QueueThree(Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(TestServers.RunDir, "exchange-" + marker);
            // The folder named by this variable is where the test then reads the sent .eml files;
            // a new folder per run keeps the expected count at two.
            Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_DIR", folder);

            new HRMSEmailService().SendEmailForExchangeServer();

            Assert.Equal("Sent", TestServers.Status("p-a"));
            Assert.Equal("Sent", TestServers.Status("p-b"));
            Assert.Equal("Wrong Email Address", TestServers.Status("p-bad"));
            string[] sent = Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).ToArray();
            Assert.Equal(2, sent.Length);
            string alice = Assert.Single(sent, m => m.Contains("To Alice " + marker));
            Assert.Contains("From: hr@example.com", alice);
            Assert.Contains("To: alice@example.com", alice);
            Assert.Contains("text/html", alice);
            Assert.Contains("<p>Dear <b>Alice</b></p>", alice);
        }
    }
}
