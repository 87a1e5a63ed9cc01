/*
 * Checks the small rules the send jobs use: IsEmail's accepted and refused inputs, and
 * EventLogHelper's message layout and its -1 on a null exception. It also runs two SendAsyncEmail
 * cases against the test database and SMTP server. In the first, a row polled twice is mailed
 * once; in the second, a missing settings row's error ends up as the row's status.
 */
using System;
using Xunit;

namespace HRMSEmailService.Tests
{
    /// <summary>The rules that the service's send jobs rest on.</summary>
    public class ServiceRulesTests
    {
        [Fact]
        public void IsEmailAcceptsAddressesAndRefusesTheRest()
        {
            HRMSEmailService service = new HRMSEmailService();
            Assert.True(service.IsEmail("alice@example.com"));
            Assert.True(service.IsEmail("first.last+tag@mail.example.org"));
            // Mixed case is accepted; a domain with no dot, a missing local part and an empty
            // string are refused.
            Assert.True(service.IsEmail("Dan@Example.COM"));
            Assert.False(service.IsEmail("not-an-address"));
            Assert.False(service.IsEmail("alice@example"));
            Assert.False(service.IsEmail("@example.com"));
            Assert.False(service.IsEmail(""));
        }

        [Fact]
        public void EventLogHelperLaysOutTheMessageAndAnswersMinusOneOnFailure()
        {
            EventLogHelper helper = new EventLogHelper("App", "Page.cs", "Name.Space", "Method") { Message = "text" };
            string nl = Environment.NewLine;
            Assert.Equal("Page Name :: Page.cs" + nl + "NameSpace :: Name.Space" + nl + "Method Name :: Method" + nl + "Message :: text" + nl,
                helper.compileCompleteMessage());
            Assert.Equal(-1, helper.createEventLogForError((Exception)null));
        }

        [Fact]
        public void SendAsyncEmailSendsARowOnceWhenThePollComesBeforeTheSendCompletes()
        {
            TestServers.Reset();
            string marker = Guid.NewGuid().ToString("N");
            TestServers.Queue("once", "alice@example.com", "Once " + marker, "<p>x</p>");
            HRMSEmailService service = new HRMSEmailService();

            // Two calls back to back, so the second can poll while the first send is still
            // running.
            service.SendAsyncEmail();
            service.SendAsyncEmail();

            Assert.True(TestServers.WaitFor(() => TestServers.Status("once") == "Sent"));
            // Leaves time for a second copy to arrive before asserting that there is exactly one
            // mail.
            System.Threading.Thread.Sleep(1000);
            Assert.Single(TestServers.Mails("Once " + marker));
        }

        [Fact]
        public void SendAsyncEmailWritesTheFailureAsTheStatusWhenTheSettingsRowIsMissing()
        {
            TestServers.Reset();
            TestServers.Execute("DELETE FROM SETUP_EMAILCONFIG");
            TestServers.Queue("nosettings", "alice@example.com", "No settings", "<p>x</p>");

            new HRMSEmailService().SendAsyncEmail();

            // The text of the error from reading the empty settings table's first row is stored as
            // the queue row's status.
            Assert.StartsWith("There is no row at position 0.", TestServers.Status("nosettings"));
        }
    }
}
