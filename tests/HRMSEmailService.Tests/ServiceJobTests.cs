/*
 * Runs the built service as a separate process and through InstallUtil, each time on its own copy
 * made by InstallCopy. The first test starts the copy under mono-service and lets it send queued
 * mail by polling. It then pauses, continues and stops the service with Unix signals, checking the
 * queue, the Maildir and a file-based event log along the way. The second test installs one copy
 * several times over and reads back the connection string and settings that the installer writes
 * into its config. Each of those installs starts from the config the previous one left.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace HRMSEmailService.Tests
{
    /// <summary>The service's jobs, through its own code as Program and mono-service join it.</summary>
    public class ServiceJobTests
    {
        /// <summary>Copies the built service beside a config of its own, with the given settings (null: left out).</summary>
        private static string InstallCopy(params string[] settings)
        {
            // A new folder per call under RunDir, so copies never share files or a lock.
            string dir = Path.Combine(TestServers.RunDir, "service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in new[] { "HRMSEmailService.exe", "Microsoft.Exchange.WebServices.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
            // Starts from the test assembly's own config file, so the copy reaches the same
            // database and SMTP server.
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // Settings come as key and value pairs; First throws if a key is not in the config,
            // and an odd count fails at settings[i + 1].
            for (int i = 0; i < settings.Length; i += 2)
            {
                XElement setting = config.Descendants("add").First(e => (string)e.Attribute("key") == settings[i]);
                if (settings[i + 1] == null) setting.Remove();
                else setting.SetAttributeValue("value", settings[i + 1]);
            }
            // Saved under the exe's name so the copied service reads it as its own config.
            config.Save(Path.Combine(dir, "HRMSEmailService.exe.config"));
            return dir;
        }

        private static void Signal(Process process, string signal)
        {
            // Sends the signal with the kill command and waits for that command to return, not for
            // the service to react.
            Process.Start("kill", "-" + signal + " " + process.Id).WaitForExit();
        }

        [Fact]
        public void MonoServiceStartsPollsSendsPausesContinuesAndStops()
        {
            TestServers.Reset();
            string marker = Guid.NewGuid().ToString("N");
            TestServers.Queue("s2-a", "alice@example.com", "To Alice " + marker, "<p>Dear <b>Alice</b></p>");
            TestServers.Queue("s2-b", "bob@example.com", "To Bob " + marker, "<p>Dear Bob</p>");
            TestServers.Queue("s2-bad", "not-an-address", "Nowhere " + marker, "<p>x</p>");
            // Sets a poll interval of 3000, turns on event logging and sets PerformaceEmail to 0
            // where the tests' config has 1.
            string dir = InstallCopy("servicepollinterval", "3000", "EventLogTag", "1", "PerformaceEmail", "0");
            // --no-daemon keeps the service attached to this Process so it can be waited on and
            // killed; the lock file lives in the copy's own folder.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(dir, "lock") + " HRMSEmailService.exe")
            { WorkingDirectory = dir, UseShellExecute = false };
            // Makes Mono's EventLog write to files under the copy's eventlog folder, which the
            // test later searches for the logged text.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(dir, "eventlog");

            using (Process service = Process.Start(start))
            {
                try
                {
                    Assert.True(TestServers.WaitFor(() => TestServers.Status("s2-a") == "Sent" && TestServers.Status("s2-b") == "Sent"));
                    // USR1 pauses the service under mono-service. The bad row's status is then
                    // read without waiting, so it must already be set by the time the good rows
                    // show Sent.
                    Signal(service, "USR1");
                    Assert.Equal("Wrong Email Address", TestServers.Status("s2-bad"));
                    string alice = Assert.Single(TestServers.Mails("To Alice " + marker));
                    Assert.Contains("To: alice@example.com", alice);
                    Assert.Contains("<p>Dear <b>Alice</b></p>", alice);
                    Assert.NotEmpty(TestServers.Mails("To Bob " + marker));
                    Assert.Contains(Directory.GetFiles(Path.Combine(dir, "eventlog"), "*.log", SearchOption.AllDirectories),
                        f => File.ReadAllText(f).Contains("Get topNRecords"));

                    TestServers.Queue("s1-paused", "carol@example.com", "While paused " + marker, "<p>later</p>");
                    // Waits 4000 ms, more than the 3000 set as servicepollinterval, so a running
                    // service would have polled at least once.
                    Thread.Sleep(4000);
                    Assert.Equal("Pending", TestServers.Status("s1-paused"));
                    // USR2 continues the service, and a later poll sends the row queued while it
                    // was paused.
                    Signal(service, "USR2");
                    Assert.True(TestServers.WaitFor(() => TestServers.Status("s1-paused") == "Sent"));

                    // TERM stops the service, and the process must exit within ten seconds.
                    Signal(service, "TERM");
                    Assert.True(service.WaitForExit(10000));
                }
                finally
                {
                    // Kills the service if an assert failed first, so no process is left polling
                    // the shared queue.
                    if (!service.HasExited) service.Kill();
                }
            }
        }
    

        /// <summary>
        /// Runs InstallUtil from the test's bin folder on the copied exe with /Name=value
        /// parameters. It requires exit code 0 and returns the config as the installer left it.
        /// </summary>
        private static XDocument Install(string dir, params string[] parameters)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "InstallUtil.exe " + Path.Combine(dir, "HRMSEmailService.exe") + " " + string.Join(" ", parameters))
            { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false };
            using (Process installUtil = Process.Start(start))
            {
                installUtil.WaitForExit();
                Assert.Equal(0, installUtil.ExitCode);
            }
            return XDocument.Load(Path.Combine(dir, "HRMSEmailService.exe.config"));
        }

        private static string Value(XDocument config, string attribute, string name, string valueAttribute)
        {
            // Returns null when no add element matches; SingleOrDefault throws if two of them do.
            return config.Descendants("add").Where(e => (string)e.Attribute(attribute) == name).Select(e => (string)e.Attribute(valueAttribute)).SingleOrDefault();
        }

        [Fact]
        public void InstallerWritesTheConnectionSettingsIntoTheConfig()
        {
            // An empty PerformaceEmail in the service's config counts as there: no /PerfEmail removes it.
            string dir = InstallCopy("PerformaceEmail", "");
            // With DatabaseType 1 and no /PerfEmail, the PerformaceEmail key that InstallCopy
            // emptied is removed.
            Assert.DoesNotContain("PerformaceEmail", Install(dir, "/DataSource=127.0.0.1,14330", "/InitialCatalog=hrms", "/UserID=sa", "/Password=pw", "/DatabaseType=1").ToString());
            XDocument sqlServer = Install(dir, "/DataSource=127.0.0.1,14330", "/InitialCatalog=hrms", "/UserID=sa", "/Password=pw", "/DatabaseType=1", "/PerfEmail=1");
            Assert.Equal("Data Source =127.0.0.1,14330;Initial Catalog=hrms; User ID =sa; Password =pw", Value(sqlServer, "name", "HRMSConnectionStringSqlServer", "connectionString"));
            Assert.Equal("SQLSERVER", Value(sqlServer, "key", "HRMSDatabaseName", "value"));
            Assert.Equal("1", Value(sqlServer, "key", "PerformaceEmail", "value"));

            // The reinstalls find PerformaceEmail in the service's config: /PerfEmail=2 sets it, none removes it.
            XDocument oracle = Install(dir, "/DataSource=ORCL", "/UserID=hr", "/Password=pw", "/DatabaseType=2", "/PerfEmail=2");
            // The Oracle string has no initial catalog and carries doubled semicolons, and the SQL
            // Server string from the previous install is gone.
            Assert.Equal("Data Source =ORCL;;Persist Security Info=True;; User ID =hr; Password =pw", Value(oracle, "name", "HRMSConnectionStringORACLE", "connectionString"));
            Assert.Null(Value(oracle, "name", "HRMSConnectionStringSqlServer", "connectionString"));
            Assert.Equal("ORACLE", Value(oracle, "key", "HRMSDatabaseName", "value"));
            // /PerfEmail=2 is written as 0.
            Assert.Equal("0", Value(oracle, "key", "PerformaceEmail", "value"));
            Assert.Null(Value(Install(dir, "/DataSource=ORCL", "/UserID=hr", "/Password=pw", "/DatabaseType=2"), "key", "PerformaceEmail", "value"));
        }
    }
}
