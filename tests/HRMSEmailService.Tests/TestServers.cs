/*
 * Shared helpers that every test uses to reach the SQL Server database through SqlClient, reset
 * the mail tables, queue rows, wait for results and read the SMTP server's Maildir. Test
 * parallelization is turned off for the whole assembly because all tests share the one database
 * and Maildir. Each Query opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HRMSEmailService.Tests
{
    /// <summary>
    /// The servers that scripts/servers.sh starts: the SQL Server stand-in (through SqlClient, as
    /// the code reaches it) and the SMTP server's Maildir.
    /// </summary>
    public static class TestServers
    {
        /// <summary>
        /// Folder shared with the servers, holding the Maildir and the per-test service copies; it
        /// is /tmp/hrms-run when RUN_DIR is unset.
        /// </summary>
        public static readonly string RunDir = Environment.GetEnvironmentVariable("RUN_DIR") ?? "/tmp/hrms-run";

        public static void Execute(string sql, params object[] values)
        {
            // Runs the statement through Query and drops the table; Fill also runs statements that
            // return no rows.
            Query(sql, values);
        }

        public static DataTable Query(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["HRMSConnectionStringSqlServer"].ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // Values bind to @p0, @p1 and so on in order, with null sent as DBNull; a
                // statement can use one parameter twice, as Setup does with @p0 for EMP_ID and
                // EMP_CODE.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                DataTable table = new DataTable();
                // Fill opens and closes the connection itself.
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        /// <summary>Empties the tables and sets the SMTP server's settings row.</summary>
        public static void Reset(params string[] tables)
        {
            // The queue and settings tables are always emptied first, then the given tables in the
            // order given.
            foreach (string table in new[] { "ADMIN_MAILQUEUE", "SETUP_EMAILCONFIG" }.Concat(tables)) Execute("DELETE FROM " + table);
            // A single settings row for the local SMTP server on port 2525 without SSL;
            // SendAsyncEmail fails without it.
            Execute("INSERT INTO SETUP_EMAILCONFIG (SMTP_SERVER, EMAIL, REPLY_TO, EMAIL_PASSWORD, DISPLAY_NAME, PORT, ENABLE_SSL, DOMAIN_NAME, USER_NAME) " +
                    "VALUES ('127.0.0.1', 'hr@example.com', 'hr@example.com', 'secret', 'HR Department', 2525, 0, '', 'hr')");
        }

        public static void Queue(string id, string recipient, string subject, string body)
        {
            Execute("INSERT INTO ADMIN_MAILQUEUE (MQ_ID, MQ_STATUS, MQ_RECIPIENT, MQ_SUBJECT, MQ_BODY) VALUES (@p0, 'Pending', @p1, @p2, @p3)", id, recipient, subject, body);
        }

        public static string Status(string id)
        {
            // Throws if no row has the id.
            return Query("SELECT MQ_STATUS FROM ADMIN_MAILQUEUE WHERE MQ_ID = @p0", id).Rows[0][0].ToString();
        }

        /// <summary>Waits until the condition holds, up to the given seconds.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked once before any sleep and then every 200 ms; the method
            // returns false once the time has passed and true as soon as the condition holds.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>The raw messages that the SMTP server received whose text holds the marker.</summary>
        public static List<string> Mails(string marker)
        {
            string folder = Path.Combine(RunDir, "mail", "new");
            // When the server has not yet received any message the folder may not exist, and the
            // answer is an empty list.
            if (!Directory.Exists(folder)) return new List<string>();
            return Directory.GetFiles(folder).Select(File.ReadAllText).Where(m => m.Contains(marker)).ToList();
        }
    }
}
