/*
 * Drives the email and letter business objects against seeded HR tables and checks what they store
 * in RPT_DOCUMENT and ADMIN_MAILQUEUE and the codes they return. Each database test first calls
 * Setup, then builds an envelope with Wrap and passes it to the method under test. The CreateTable
 * and HTML tests use only an in-memory DataTable and no database.
 */
using System;
using System.Data;
using System.Linq;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.SERVICES.EMAIL.BUSINESSLOGIC;
using TORSADEX.HR.SERVICES.EMAIL.CORE;
using Xunit;

namespace HRMSEmailService.Tests
{
    /// <summary>The TORSADEX library as the HRMS application calls it.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// Each field uses 'as', so if the factory returns an object without the interface, the
        /// field is null and the first test that uses it fails with NullReferenceException.
        /// </summary>
        private static readonly IBLEmails Emails = EmailsBLFactory.GetEmailsBL() as IBLEmails;
        private static readonly IBLGenLetters Letters = EmailsBLFactory.GetGenLettersBL() as IBLGenLetters;

        private static IEnvelope Wrap(object master, string id = null)
        {
            IEnvelope envelope = new Envelope();
            envelope.SetMaster(master);
            envelope.ID = id;
            return envelope;
        }

        /// <summary>
        /// The expected letters below are worked out from these rows. Employee E3 has no email,
        /// entity 0's 'today' property supplies [[Date]], and [[Unknown]] matches no property.
        /// </summary>
        private static void Setup()
        {
            TestServers.Reset("SETUP_EMPLOYEE", "RECT_CANDIDATE", "RPT_ENTITY", "RPT_ENTITYPROPERTY", "RPT_TEMPLATE", "RPT_DOCUMENT");
            TestServers.Execute("INSERT INTO SETUP_EMPLOYEE (EMP_ID, EMP_CODE, EMP_FIRSTNAME, EMP_LASTNAME, EMP_EMAIL) VALUES " +
                "('E1', 'C1', 'Eve', 'Ess', 'eve@example.com'), ('E2', 'C2', 'Gus', 'Gee', 'gus@example.com'), ('E3', 'C3', 'Nomail', 'Person', NULL)");
            TestServers.Execute("INSERT INTO RECT_CANDIDATE (CND_ID, CND_NAME, CND_EMAIL) VALUES ('E1', 'Cara Candidate', 'cara@example.com')");
            TestServers.Execute("INSERT INTO RPT_ENTITY (ENTITY_ID, ENTITY_NAME, ENTITY_TABLE) VALUES (1, 'Employee', 'SETUP_EMPLOYEE')");
            TestServers.Execute("INSERT INTO RPT_ENTITYPROPERTY (ENTITY_ID, PROP_NAME, PROP_TITLE, PROP_ISPK, PROP_ISFK) VALUES " +
                "(1, 'EMP_ID', 'Employee Id', 1, 0), (1, 'EMP_FIRSTNAME', 'First Name', 0, 0), (0, 'today', 'Date', 0, 0)");
            TestServers.Execute("INSERT INTO RPT_TEMPLATE (TMPLT_ID, MODULE_ID, TMPLT_TITLE, TMPLT_ACTIVE, ENTITY_ID, TMPLT_DOCUMENT) VALUES " +
                "(7, 4, 'Schedule', 1, 1, '<p>[[Date]]</p><p>Dear [[First Name]] [[EMP_LASTNAME]] [[Unknown]]</p>[[Table]]')");
        }

        private static void Document(int id, string key, string letter, int template = 7)
        {
            // Parameters bind by position: @p0 id, @p1 key, @p2 number, @p3 letter and @p4
            // template, so document 2 of template 7 gets DOC_NUMBER "7-2".
            TestServers.Execute("INSERT INTO RPT_DOCUMENT (DOC_ID, TMPLT_ID, DOC_KEYVALUES, DOC_NUMBER, DOC_LETTER) VALUES (@p0, @p4, @p1, @p2, @p3)", id, key, template + "-" + id, letter, template);
        }

        private static int Generate(string kind, string ids, string key = "E1")
        {
            // TemplateId is always 7 here, so a document under any other template is never picked.
            return Emails.GenerateEmails(Wrap(new EmailsSchema { Case = kind, RecipientIds = ids, TemplateId = 7, DocKeyValue = key, Subject = "Letter" }));
        }

        private static DataTable Queue()
        {
            return TestServers.Query("SELECT MQ_RECIPIENT, MQ_STATUS, MQ_FROM, MQ_SUBJECT, MQ_BODY, ENTEREDBY FROM ADMIN_MAILQUEUE ORDER BY MQ_RECIPIENT");
        }

        private static DataTable ScheduleRows()
        {
            DataTable rows = new DataTable();
            // In the first row, the ASMSCHDT_SENDEMAIL values "1", "0" and " " show which rows the
            // table builders keep. The last row has an empty end date and an empty Asesee_Name.
            foreach (string column in new[] { "ASMSCHDT_SENDEMAIL", "PLNSTG_TITLE", "ASMSCHDT_DATESCHEDULED", "ASMSCHDT_DATESCHEDULEDEND", "ASMSCH_CANDIDATEID", "SchAsr_AssessorId", "Appraiser_Name", "Asesee_Name" })
                rows.Columns.Add(column);
            rows.Rows.Add("1", "Self", "2026-12-20", "2026-12-24", "E1", "A1", "Adam Apple", "Eve Ess");
            rows.Rows.Add("0", "Skipped", "2026-12-20", "2026-12-24", "E1", "A1", "Adam Apple", "Eve Ess");
            rows.Rows.Add(" ", "Blank", "2026-12-20", "2026-12-24", "E1", "A1", "Adam Apple", "Eve Ess");
            rows.Rows.Add("1", "Manager <Review>", "2027-01-05", "", "E1", "A2", "Bea Bee", "");
            return rows;
        }

        [Fact]
        public void GenerateLettersStoresEachCandidatesFilledLetterAndGenerateEmailsQueuesIt()
        {
            Setup();
            DataTable candidates = new DataTable();
            candidates.Columns.Add("ID");
            candidates.Rows.Add("E1");
            candidates.Rows.Add("E2");

            // In the template, [[Date]] becomes today's date as Convert.ToString writes it.
            // [[First Name]] is matched by PROP_TITLE and [[EMP_LASTNAME]] by column name.
            // [[Unknown]] becomes empty, leaving "Eve Ess ", and [[Table]] becomes ScheduleTable.
            Assert.Equal(1, Letters.GenerateLetters(Wrap(new GenLettersSchema { ModuleId = 4, TemplateId = 7, dt = candidates, ScheduleTable = "<table>schedule</table>" })));

            DataTable documents = TestServers.Query("SELECT DOC_KEYVALUES, DOC_LETTER FROM RPT_DOCUMENT ORDER BY DOC_ID");
            Assert.Equal(new[] { "E1", "E2" }, documents.Rows.Cast<DataRow>().Select(r => r["DOC_KEYVALUES"].ToString()));
            string letter = documents.Rows[0]["DOC_LETTER"].ToString();
            Assert.Equal("<p>" + Convert.ToString(DateTime.Today) + "</p><p>Dear Eve Ess </p><table>schedule</table>", letter);
            Assert.Contains("Dear Gus Gee", documents.Rows[1]["DOC_LETTER"].ToString());

            Assert.Equal(1, Generate("Employees", "E1"));
            DataRow queued = Queue().Rows.Cast<DataRow>().Single();
            Assert.Equal("eve@example.com", queued["MQ_RECIPIENT"]);
            Assert.Equal("Pending", queued["MQ_STATUS"]);
            Assert.Equal("Letter", queued["MQ_SUBJECT"]);
            // The queued body must equal the stored letter exactly, not a new fill of the
            // template.
            Assert.Equal(letter, queued["MQ_BODY"]);

            // Entity 2 has two key columns: the letter is stored under both of the candidate's values.
            TestServers.Execute("INSERT INTO RPT_ENTITY (ENTITY_ID, ENTITY_NAME, ENTITY_TABLE) VALUES (2, 'Employee by code', 'SETUP_EMPLOYEE')");
            TestServers.Execute("INSERT INTO RPT_ENTITYPROPERTY (ENTITY_ID, PROP_NAME, PROP_ISPK, PROP_ISFK) VALUES (2, 'EMP_ID', 1, 0), (2, 'EMP_CODE', 1, 0)");
            TestServers.Execute("INSERT INTO RPT_TEMPLATE (TMPLT_ID, MODULE_ID, TMPLT_TITLE, TMPLT_ACTIVE, ENTITY_ID, TMPLT_DOCUMENT) VALUES (8, 4, 'Coded', 1, 2, 'Dear [[EMP_FIRSTNAME]]')");
            DataTable coded = new DataTable();
            coded.Columns.Add("ID");
            coded.Columns.Add("EMP_CODE");
            coded.Rows.Add("E2", "C2");
            Assert.Equal(1, Letters.GenerateLetters(Wrap(new GenLettersSchema { ModuleId = 4, TemplateId = 8, dt = coded, ScheduleTable = "" })));
            // E2 and C2 are joined with a comma in the order "C2,E2". The result has only the two
            // selected columns.
            Assert.Equal(new object[] { "C2,E2", "Dear Gus" }, TestServers.Query("SELECT DOC_KEYVALUES, DOC_LETTER FROM RPT_DOCUMENT WHERE TMPLT_ID = 8").Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void GenerateLettersAnswersMinusOneForAMissingTemplate()
        {
            Setup();
            DataTable candidates = new DataTable();
            candidates.Columns.Add("ID");
            candidates.Rows.Add("E1");

            // Template 7 belongs to module 4, so asking for it under module 5 counts as missing,
            // and no document row may be written.
            Assert.Equal(-1, Letters.GenerateLetters(Wrap(new GenLettersSchema { ModuleId = 5, TemplateId = 7, dt = candidates, ScheduleTable = "" })));
            Assert.Empty(TestServers.Query("SELECT DOC_ID FROM RPT_DOCUMENT").Rows);
        }

        [Fact]
        public void GenerateEmailsQueuesTheNewestLetterForEachRecipientWithAnAddress()
        {
            Setup();
            Document(1, "E1", "<p>old</p>");
            Document(2, "E1", "<p>newest</p>");
            Document(3, "E1", "<p>another template</p>", 12);

            // The case name matches regardless of case. The quotes, blanks and empty entry in the
            // list are ignored. E3 has no address and is skipped, so 2 mails are queued and 1 is
            // returned.
            Assert.Equal(1, Generate("employees", " 'E1', 'E3' ,, 'E2'"));

            DataTable queue = Queue();
            Assert.Equal(new[] { "eve@example.com", "gus@example.com" }, queue.Rows.Cast<DataRow>().Select(r => r["MQ_RECIPIENT"].ToString()));
            // Document 2 beats document 1, and document 3 is ignored because it belongs to
            // template 12.
            Assert.All(queue.Rows.Cast<DataRow>(), r => Assert.Equal("<p>newest</p>", r["MQ_BODY"]));

            TestServers.Execute("DELETE FROM ADMIN_MAILQUEUE");
            // With Applicants the same id E1 is looked up in RECT_CANDIDATE, so the candidate's
            // address is used, not the employee's.
            Assert.Equal(1, Generate("Applicants", "E1"));
            Assert.Equal("cara@example.com", Queue().Rows.Cast<DataRow>().Single()["MQ_RECIPIENT"]);
        }

        [Fact]
        public void GenerateEmailsAnswersMinusOneForBlanksOrWhenNothingIsFound()
        {
            Setup();
            Document(1, "E1", "<p>letter</p>");

            // In order, these calls fail on a blank case, a blank id list, an unknown case, an
            // employee that does not exist and a key (E2) with no document. Each must queue
            // nothing.
            Assert.Equal(-1, Generate(" ", "E1"));
            Assert.Equal(-1, Generate("Employees", " "));
            Assert.Equal(-1, Generate("Others", "E1"));
            Assert.Equal(-1, Generate("Employees", "E9"));
            Assert.Equal(-1, Generate("Employees", "E1", "E2"));
            Assert.Empty(Queue().Rows);
        }

        [Fact]
        public void GenerateEmailsByDocIdQueuesOneMailFromOneEmployeeToAnother()
        {
            Setup();

            // The quoted 'E2' is accepted here too. From is the sender's address and ENTEREDBY is
            // UserID.
            Assert.Equal(1, Emails.GenerateEmails_ByDocId(Wrap(new EmailsSchema { Case = "Employees", SenderIds = "E1", RecipientIds = "'E2'", Subject = "Review", EmailBody = "<p>done</p>", UserID = "U7" })));
            // In this method only Employees is accepted, and an unknown sender gives -1 as well.
            Assert.Equal(-1, Emails.GenerateEmails_ByDocId(Wrap(new EmailsSchema { Case = "Applicants", SenderIds = "E1", RecipientIds = "E2" })));
            Assert.Equal(-1, Emails.GenerateEmails_ByDocId(Wrap(new EmailsSchema { Case = "Employees", SenderIds = "E9", RecipientIds = "E2" })));

            DataRow queued = Queue().Rows.Cast<DataRow>().Single();
            Assert.Equal("eve@example.com", queued["MQ_FROM"]);
            Assert.Equal("gus@example.com", queued["MQ_RECIPIENT"]);
            Assert.Equal("Review", queued["MQ_SUBJECT"]);
            Assert.Equal("<p>done</p>", queued["MQ_BODY"]);
            Assert.Equal("U7", queued["ENTEREDBY"]);
        }

        [Fact]
        public void SendEmailToEmployeesQueuesTheMailAsGiven()
        {
            Setup();
            // The body is 9007 characters long, and the assertion below expects it back whole.
            string body = "<p>" + new string('x', 9000) + "</p>";

            Assert.Equal(1, Emails.SendEmailToEmployees(Wrap(new EmailsSchema { EmailFrom = "hr@example.com", RecipientEmail = "team@example.com", Subject = "Notice", EmailBody = body })));

            DataRow queued = Queue().Rows.Cast<DataRow>().Single();
            Assert.Equal("hr@example.com", queued["MQ_FROM"]);
            Assert.Equal("team@example.com", queued["MQ_RECIPIENT"]);
            Assert.Equal("Pending", queued["MQ_STATUS"]);
            Assert.Equal(body, queued["MQ_BODY"]);
        }

        [Fact]
        public void CreateTableKeepsTheRowsToMailAndFormatsTheirDates()
        {
            DataTable candidate = Letters.CreateTable(Wrap(ScheduleRows()));
            // Three columns are renamed, ASMSCH_CANDIDATEID keeps its name, and the other source
            // columns are dropped.
            Assert.Equal(new[] { "Step", "Schedule Start Date", "Schedule End Date", "ASMSCH_CANDIDATEID", "Appraiser's Name" }, candidate.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Self", "20/Dec/2026", "24/Dec/2026", "E1", "Adam Apple" }, candidate.Rows[0].ItemArray);
            // Only rows whose flag is "1" survive, so the count is 2. Dates become dd/MMM/yyyy
            // ("2026-12-20" gives "20/Dec/2026"), and the empty end date gives DBNull.
            Assert.Equal(new object[] { "Manager <Review>", "05/Jan/2027", DBNull.Value, "E1", "Bea Bee" }, candidate.Rows[1].ItemArray);
            Assert.Equal(2, candidate.Rows.Count);

            DataTable assessor = Letters.CreateTableForAssessor(Wrap(ScheduleRows()));
            Assert.Equal(new object[] { "Self", "20/Dec/2026", "24/Dec/2026", "A1", "Eve Ess" }, assessor.Rows[0].ItemArray);
            // The assessor table takes SchAsr_AssessorId and Asesee_Name instead. Here the empty
            // name stays an empty string rather than DBNull.
            Assert.Equal("", assessor.Rows[1]["Assesse Name"]);
            Assert.Equal(2, assessor.Rows.Count);
        }

        [Fact]
        public void ConvertTableToHTMLLeavesOutTheColumnThatTheIDNames()
        {
            DataTable table = Letters.CreateTable(Wrap(ScheduleRows()));

            // ID "3" is the zero-based position of ASMSCH_CANDIDATEID, the column that must not
            // appear.
            string html = Letters.ConvertTableToHTML(Wrap(table.DefaultView, "3"));

            Assert.Contains("<td align='left' valign='top'>Appraiser&#39;s Name</td>", html);
            Assert.Contains("<td align='left' valign='top'>Manager &lt;Review&gt;</td>", html);
            Assert.DoesNotContain("ASMSCH_CANDIDATEID", html);
            Assert.DoesNotContain(">E1<", html);
            // That makes three rows: the header row plus the two data rows. Text is HTML-encoded,
            // so the apostrophe and angle brackets appear as entities.
            Assert.Equal(3, html.Split(new[] { "<tr " }, StringSplitOptions.None).Length - 1);
            // ID "9" matches no column, so every column, E1 included, is written.
            Assert.Contains(">E1<", Letters.ConvertTableToHTML(Wrap(table.DefaultView, "9")));
        }
    }
}
