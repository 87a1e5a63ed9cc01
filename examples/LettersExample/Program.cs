// An example of how the HRMS application calls the TORSADEX e-mail library:
//   mono LettersExample.exe MODULE_ID TEMPLATE_ID EMP_ID [EMP_ID ...]
// For each employee it builds the schedule table from the employee's assessment schedule rows,
// generates the template's letter and queues it to the employee; then it queues one mail with
// SendEmailToEmployees and one from the first employee to the last with GenerateEmails_ByDocId.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.SERVICES.EMAIL.BUSINESSLOGIC;
using TORSADEX.HR.SERVICES.EMAIL.CORE;

static class Program
{
    /// <summary>
    /// Returns 2 when fewer than three arguments are given and 0 once every mail is queued; any
    /// exception from parsing, the database or the libraries propagates out of Main.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: LettersExample.exe MODULE_ID TEMPLATE_ID EMP_ID [EMP_ID ...]");
            return 2;
        }
        // int.Parse throws FormatException for a non-numeric module or template id, before any
        // database work.
        int moduleId = int.Parse(args[0]), templateId = int.Parse(args[1]);
        // An as cast gives null if a factory's object does not implement the interface, and the
        // first call on it then throws NullReferenceException.
        IBLGenLetters letters = EmailsBLFactory.GetGenLettersBL() as IBLGenLetters;
        IBLEmails emails = EmailsBLFactory.GetEmailsBL() as IBLEmails;

        // Arguments from index 2 on are employee ids, and each one goes through the same four
        // calls with a fresh Envelope for each call.
        for (int i = 2; i < args.Length; i++)
        {
            string employee = args[i];
            IEnvelope envelope = new Envelope();
            envelope.SetMaster(ScheduleRows(employee));
            DataTable schedule = letters.CreateTable(envelope);
            Console.WriteLine(employee + ": CreateTable -> " + schedule.Rows.Count + " rows");

            envelope = new Envelope();
            // ConvertTableToHTML gets the table's DefaultView rather than the DataTable itself,
            // and the HTML it returns becomes the ScheduleTable of the letter below.
            envelope.SetMaster(schedule.DefaultView);
            envelope.ID = "3";
            string html = letters.ConvertTableToHTML(envelope);
            Console.WriteLine(employee + ": ConvertTableToHTML -> " + html.Length + " characters");

            // A one-column, one-row table holding only this employee's id as EMP_ID, passed to
            // GenerateLetters as dt.
            DataTable candidates = new DataTable();
            candidates.Columns.Add("EMP_ID");
            candidates.Rows.Add(employee);
            envelope = new Envelope();
            envelope.SetMaster(new GenLettersSchema { ModuleId = moduleId, TemplateId = templateId, dt = candidates, ScheduleTable = html });
            Console.WriteLine(employee + ": GenerateLetters -> " + letters.GenerateLetters(envelope));

            envelope = new Envelope();
            // The mail uses the same template as the letter, with the employee as both the
            // recipient and the DocKeyValue.
            envelope.SetMaster(new EmailsSchema { Case = "Employees", RecipientIds = employee, TemplateId = templateId, DocKeyValue = employee, Subject = "Your assessment schedule" });
            Console.WriteLine(employee + ": GenerateEmails -> " + emails.GenerateEmails(envelope));
        }

        IEnvelope mail = new Envelope();
        // args.Length - 2 is the count of employee ids: for example, MODULE_ID TEMPLATE_ID E1 E2
        // gives 2.
        mail.SetMaster(new EmailsSchema { EmailFrom = "hr@example.com", RecipientEmail = "hr-team@example.com", Subject = "Letters generated", EmailBody = "<p>Assessment letters were queued for " + (args.Length - 2) + " employees.</p>" });
        Console.WriteLine("SendEmailToEmployees -> " + emails.SendEmailToEmployees(mail));

        mail = new Envelope();
        // args[2] is the first employee id and args[args.Length - 1] the last; when only one id is
        // given, sender and recipient are the same employee.
        mail.SetMaster(new EmailsSchema { Case = "Employees", SenderIds = args[2], RecipientIds = args[args.Length - 1], Subject = "Please review my assessment", EmailBody = "<p>My self assessment is done.</p>", UserID = args[2] });
        Console.WriteLine("GenerateEmails_ByDocId -> " + emails.GenerateEmails_ByDocId(mail));
        return 0;
    }

    /// <summary>The employee's assessment schedule rows, with the columns that CreateTable reads.</summary>
    static DataTable ScheduleRows(string employee)
    {
        Database database = DatabaseFactory.CreateDatabase();
        // The LEFT OUTER joins keep a stage with no assessor, and its Appraiser_Name is then a
        // single space because each IsNull gives ''. A stage with several assessors gives one row
        // per assessor, and rows come in order of scheduled date.
        DbCommand command = database.GetSqlStringCommand(
            " SELECT PRFM_ASMNTSCHDETAIL.ASMSCHDT_SENDEMAIL, PRFM_ASMNTPLANSTAGE.PLNSTG_TITLE, " +
            "        PRFM_ASMNTSCHDETAIL.ASMSCHDT_DATESCHEDULED, PRFM_ASMNTSCHDETAIL.ASMSCHDT_DATESCHEDULEDEND, " +
            "        PRFM_ASMNTSCHEDULE.ASMSCH_CANDIDATEID, " +
            "        IsNull( Appraiser.EMP_FIRSTNAME, '' ) + ' ' + IsNull( Appraiser.EMP_LASTNAME, '' ) As Appraiser_Name " +
            "   FROM PRFM_ASMNTSCHDETAIL " +
            "  INNER JOIN PRFM_ASMNTSCHEDULE ON PRFM_ASMNTSCHEDULE.ASMSCH_ID = PRFM_ASMNTSCHDETAIL.ASMSCH_ID " +
            "  INNER JOIN PRFM_ASMNTPLANSTAGE ON PRFM_ASMNTPLANSTAGE.PLNSTG_ID = PRFM_ASMNTSCHDETAIL.PLNSTG_ID " +
            "   LEFT OUTER JOIN PRFM_ASMNTSCHASESOR ON PRFM_ASMNTSCHASESOR.ASMSCHDT_ID = PRFM_ASMNTSCHDETAIL.ASMSCHDT_ID " +
            "   LEFT OUTER JOIN SETUP_EMPLOYEE AS Appraiser ON Appraiser.EMP_ID = PRFM_ASMNTSCHASESOR.SCHASR_ASSESSORID " +
            "  WHERE ( PRFM_ASMNTSCHEDULE.ASMSCH_CANDIDATEID = @EMP_ID ) " +
            "  ORDER BY PRFM_ASMNTSCHDETAIL.ASMSCHDT_DATESCHEDULED ");
        // The employee id is bound as @EMP_ID rather than written into the SQL text.
        database.AddInParameter(command, "EMP_ID", DbType.String, employee);
        // Tables[0] is the single result set; an employee with no schedule gives an empty table,
        // not null.
        return database.ExecuteDataSet(command).Tables[0];
    }
}
