/*
 * Builds a small assessment schedule in the database, runs the service's timer handler directly by
 * reflection, and checks two things: which reminder mails land in ADMIN_MAILQUEUE, and which
 * schedule detail rows get their EMAIL_INTIMATION_AUTO flag set. Setup resets the listed tables
 * and seeds employees, one plan with two stages and the schedules. Detail and Final then add the
 * rows each case needs, and Tick runs one pass. Flag reads the flag so a test can see which rows
 * were handled, and a second Tick shows that flagged rows are not queued again.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Xunit;

namespace HRMSEmailService.Tests
{
    /// <summary>The tick queues assessment reminders (PerformaceEmail=1 in the tests' config).</summary>
    public class ReminderTests
    {
        /// <summary>
        /// Tables that Reset empties after the mail queue and settings tables, so each test starts
        /// from the same rows.
        /// </summary>
        private static readonly string[] Tables = { "SETUP_EMPLOYEE", "SETUP_EMPLOYEEPLACEMENT", "JPFL_JD", "PRFM_ASMNTPLAN", "PRFM_ASMNTPLANSTAGE",
            "PRFM_ASMNTSCHEDULE", "PRFM_ASMNTSCHDETAIL", "PRFM_ASMNTSCHASESOR", "PRFM_ASMNT", "PRFM_ASMNTSTAGE" };

        /// <summary>
        /// Adds one schedule detail and its assessor row, whose id is the detail id prefixed with
        /// A. The end date is endDaysAgo days before midnight today, and the start is ten days
        /// before that. For example, 1 gives an end of yesterday with a start eleven days ago,
        /// 0.625 gives yesterday at 09:00 (15 hours back), and -5 gives an end five days ahead.
        /// </summary>
        private static void Detail(string id, string schedule, string stage, double endDaysAgo, string assessor)
        {
            TestServers.Execute("INSERT INTO PRFM_ASMNTSCHDETAIL (ASMSCHDT_ID, ASMSCH_ID, PLNSTG_ID, ASMSCHDT_DATESCHEDULED, ASMSCHDT_DATESCHEDULEDEND, ASMSCHDT_SENDEMAIL) VALUES (@p0, @p1, @p2, @p3, @p4, '1')",
                id, schedule, stage, DateTime.Today.AddDays(-endDaysAgo - 10), DateTime.Today.AddDays(-endDaysAgo));
            TestServers.Execute("INSERT INTO PRFM_ASMNTSCHASESOR (SCHASR_ID, ASMSCHDT_ID, SCHASR_ASSESSORID) VALUES (@p0, @p1, @p2)", "A" + id, id, assessor);
        }

        private static void Setup()
        {
            TestServers.Reset(Tables);
            // Four employees, each with EMP_CODE equal to EMP_ID; E1 and E2 are the candidates of
            // S1 and S2, and A1 and A2 are the assessors.
            foreach (string[] e in new[] { new[] { "E1", "Eve", "Ess", "eve@example.com" }, new[] { "E2", "Gus", "Gee", "gus@example.com" },
                new[] { "A1", "Adam", "Apple", "adam@example.com" }, new[] { "A2", "Bea", "Bee", "bea@example.com" } })
                TestServers.Execute("INSERT INTO SETUP_EMPLOYEE (EMP_ID, EMP_CODE, EMP_FIRSTNAME, EMP_LASTNAME, EMP_EMAIL) VALUES (@p0, @p0, @p1, @p2, @p3)", e[0], e[1], e[2], e[3]);
            TestServers.Execute("INSERT INTO JPFL_JD (JD_ID, JD_TITLE) VALUES ('JD1', 'Engineer')");
            // E1 has two placement rows and E2 has one; the first test still expects a single mail
            // for E1's detail.
            TestServers.Execute("INSERT INTO SETUP_EMPLOYEEPLACEMENT (EMP_ID, PL_PERIOD, JD_ID) VALUES ('E1', 1, 'JD1'), ('E1', 2, 'JD1'), ('E2', 1, 'JD1')");
            TestServers.Execute("INSERT INTO PRFM_ASMNTPLAN (PLN_ID, PLN_TITLE) VALUES ('P1', 'Annual Review')");
            // ST2 is inserted before ST1; the comments in the tests give the order in which the
            // rows come back for these stages.
            TestServers.Execute("INSERT INTO PRFM_ASMNTPLANSTAGE (PLNSTG_ID, PLN_ID, PLNSTG_TITLE) VALUES ('ST2', 'P1', 'Manager'), ('ST1', 'P1', 'Self')");
            TestServers.Execute("INSERT INTO PRFM_ASMNTSCHEDULE (ASMSCH_ID, ASMSCH_CANDIDATEID, MODULE_ID, PLN_ID, CPY_ID, ASMSCH_YEAR) VALUES ('S1', 'E1', '4', 'P1', '1', 2026), ('S2', 'E2', '4', 'P1', '1', 2026)");
        }

        /// <summary>
        /// Marks the employee's assessment stage as Final, completed four days ago.
        /// </summary>
        private static void Final(string assessment, string employee, string stage)
        {
            TestServers.Execute("INSERT INTO PRFM_ASMNT (ASM_ID, EMP_ID, PLN_ID, ASM_YEAR) VALUES (@p0, @p1, 'P1', 2026)", assessment, employee);
            TestServers.Execute("INSERT INTO PRFM_ASMNTSTAGE (ASM_ID, PLNSTG_ID, ASMSTG_STATUS, ASMSTG_DATECOMPELETE) VALUES (@p0, @p1, 'Final', @p2)", assessment, stage, DateTime.Today.AddDays(-4));
        }

        /// <summary>
        /// Runs the private timer handler with a null sender and null event args; if the method is
        /// renamed, GetMethod returns null and the call throws.
        /// </summary>
        private static void Tick(HRMSEmailService service)
        {
            typeof(HRMSEmailService).GetMethod("ServiceTimer_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { null, null });
        }

        /// <summary>
        /// A NULL flag comes back as an empty string because DBNull.ToString() is empty, so an
        /// unset flag and an emptied flag both read as "".
        /// </summary>
        private static string Flag(string detail)
        {
            return TestServers.Query("SELECT EMAIL_INTIMATION_AUTO FROM PRFM_ASMNTSCHDETAIL WHERE ASMSCHDT_ID = @p0", detail).Rows[0][0].ToString();
        }

        [Fact]
        public void TickQueuesEachReminderOnceAndTheNextTickSendsThem()
        {
            // Rows come back D1, D2, D3, D4: D1 is first (one day left); D2 follows D1, which is not
            // final (nothing); D3 is final and completed, so D4, the next stage, gets the overdue mail.
            Setup();
            Detail("D1", "S1", "ST1", 1, "A1");
            Detail("D2", "S1", "ST2", 1, "A2");
            Final("ASM1", "E1", "ST2");
            Detail("D3", "S2", "ST1", 3, "A2");
            Final("ASM2", "E2", "ST1");
            Detail("D4", "S2", "ST2", 3, "A2");
            HRMSEmailService service = new HRMSEmailService();

            Tick(service);

            // Ordered by recipient, so A1's mail for D1 comes before A2's mail for D4.
            DataTable queued = TestServers.Query("SELECT MQ_RECIPIENT, MQ_SUBJECT, MQ_STATUS, MQ_BODY FROM ADMIN_MAILQUEUE ORDER BY MQ_RECIPIENT");
            Assert.Equal(2, queued.Rows.Count);
            Assert.Equal("adam@example.com", queued.Rows[0]["MQ_RECIPIENT"]);
            Assert.Contains("One Day Left", (string)queued.Rows[0]["MQ_BODY"]);
            Assert.Contains("Eve Ess", (string)queued.Rows[0]["MQ_BODY"]);
            Assert.Equal("bea@example.com", queued.Rows[1]["MQ_RECIPIENT"]);
            Assert.Contains("Already Exceed", (string)queued.Rows[1]["MQ_BODY"]);
            Assert.All(queued.Rows.Cast<DataRow>(), r => Assert.Equal("Intimation", r["MQ_SUBJECT"]));
            Assert.All(queued.Rows.Cast<DataRow>(), r => Assert.Equal("Pending", r["MQ_STATUS"]));
            // Only the two detail rows that were mailed are flagged.
            Assert.Equal(new[] { "1", "", "", "1" }, new[] { "D1", "D2", "D3", "D4" }.Select(Flag));

            // The second pass finds D1 and D4 flagged and queues nothing new, so the count stays
            // at two, while the rows already queued get sent; WaitFor polls until both show Sent
            // or 20 seconds pass.
            Tick(service);

            Assert.Equal(2, TestServers.Query("SELECT MQ_ID FROM ADMIN_MAILQUEUE").Rows.Count);
            Assert.True(TestServers.WaitFor(() => TestServers.Query("SELECT MQ_ID FROM ADMIN_MAILQUEUE WHERE MQ_STATUS = 'Sent'").Rows.Count == 2));
        }

        [Fact]
        public void TickQueuesTheOverdueMailForFirstAndLaterRowsPastAnEndWithATimeOfDay()
        {
            // First D0 alone, of another module, overdue and with an empty flag: no mail.
            Setup();
            TestServers.Execute("INSERT INTO PRFM_ASMNTSCHEDULE (ASMSCH_ID, ASMSCH_CANDIDATEID, MODULE_ID, PLN_ID, CPY_ID, ASMSCH_YEAR) VALUES ('S3', 'E2', '5', 'P1', '1', 2026)");
            Detail("D0", "S3", "ST1", 3, "A1");
            // Sets the flag to an empty string explicitly, so D0 is overdue and unflagged yet
            // still gets no mail.
            TestServers.Execute("UPDATE PRFM_ASMNTSCHDETAIL SET EMAIL_INTIMATION_AUTO = '' WHERE ASMSCHDT_ID = 'D0'");
            Tick(new HRMSEmailService());
            Assert.Empty(TestServers.Query("SELECT MQ_ID FROM ADMIN_MAILQUEUE").Rows);
            // Removes D0 and S3 so they cannot affect the second part; the seeded schedules S1 and
            // S2 stay.
            TestServers.Execute("DELETE FROM PRFM_ASMNTSCHDETAIL; DELETE FROM PRFM_ASMNTSCHEDULE WHERE ASMSCH_ID = 'S3'");

            // Then D1, first, is three days overdue; D2 ended yesterday at 09:00 (no mail); D3, a later
            // row that is not final, is six days overdue; D4 has not ended and only closes the list.
            // (PostgreSQL returns the rows in this order for these stages.)
            Detail("D1", "S1", "ST2", 3, "A1");
            // 0.625 days back from midnight puts D2's end at 09:00 yesterday.
            Detail("D2", "S1", "ST1", 0.625, "A2");
            Detail("D3", "S2", "ST2", 6, "A2");
            // A negative value puts D4's end five days after today.
            Detail("D4", "S2", "ST1", -5, "A1");

            // While the queue refuses the reminders, no detail row is flagged, so the next tick queues them.
            TestServers.Execute("ALTER TABLE ADMIN_MAILQUEUE ADD CONSTRAINT NO_INTIMATION CHECK (MQ_SUBJECT <> 'Intimation')");
            try
            {
                Tick(new HRMSEmailService());
            }
            finally
            {
                // Dropped in finally so that later ticks and tests can queue reminders even if the
                // tick throws.
                TestServers.Execute("ALTER TABLE ADMIN_MAILQUEUE DROP CONSTRAINT NO_INTIMATION");
            }
            Assert.Empty(TestServers.Query("SELECT MQ_ID FROM ADMIN_MAILQUEUE").Rows);
            Assert.Equal(new[] { "", "", "", "" }, new[] { "D1", "D2", "D3", "D4" }.Select(Flag));

            // With the constraint gone, D1 (assessor A1) and D3 (assessor A2) are queued and
            // flagged, and D2 and D4 are not.
            Tick(new HRMSEmailService());

            DataTable queued = TestServers.Query("SELECT MQ_RECIPIENT, MQ_BODY FROM ADMIN_MAILQUEUE ORDER BY MQ_RECIPIENT");
            Assert.Equal(new[] { "adam@example.com", "bea@example.com" }, queued.Rows.Cast<DataRow>().Select(r => r["MQ_RECIPIENT"].ToString()));
            Assert.All(queued.Rows.Cast<DataRow>(), r => Assert.Contains("Already Exceed", (string)r["MQ_BODY"]));
            Assert.Equal(new[] { "1", "", "1", "" }, new[] { "D1", "D2", "D3", "D4" }.Select(Flag));
        }
    }
}
