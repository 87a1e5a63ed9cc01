/*
 * Turns an envelope carrying an AdminMailQueueSchema into one parameterised INSERT into
 * ADMIN_MAILQUEUE, creating a Database from configuration for each call.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.ADMIN.CORE;

namespace TORSADEX.HR.ADMIN.DATA
{
    internal class AdminMailQueueData
    {
        /// <summary>
        /// Writes the envelope's AdminMailQueueSchema as one ADMIN_MAILQUEUE row and returns the
        /// number of rows written.
        /// </summary>
        public int Create(IEnvelope _envelope)
        {
            // If the master is missing or of another type, the as cast gives null and the first
            // property read below throws NullReferenceException before any SQL runs.
            AdminMailQueueSchema Obj = _envelope.GetMaster() as AdminMailQueueSchema;
            Database database = DatabaseFactory.CreateDatabase();
            String sql =
            " INSERT INTO ADMIN_MAILQUEUE ( MQ_ID, MQ_QUEUEDDATE, MQ_STATUS, MQ_FROM, MQ_RECIPIENT, " +
            "                               MQ_SUBJECT, MQ_BODY, MQ_EXPIRY, ENTEREDBY ) " +
            " VALUES ( @MQ_ID, @MQ_QUEUEDDATE, @MQ_STATUS, @MQ_FROM, @MQ_RECIPIENT, " +
            "          @MQ_SUBJECT, @MQ_BODY, @MQ_EXPIRY, @ENTEREDBY ) ";

            DbCommand command = database.GetSqlStringCommand(sql);
            // MQ_ID comes from the schema as given; no id is generated here.
            database.AddInParameter(command, "MQ_ID", DbType.String, Obj.MailQueueID);
            database.AddInParameter(command, "MQ_QUEUEDDATE", DbType.DateTime, Obj.MailQueueDate);
            database.AddInParameter(command, "MQ_STATUS", DbType.String, Obj.MailQueueStatus);
            database.AddInParameter(command, "MQ_FROM", DbType.String, Obj.MailQueueFrom);
            database.AddInParameter(command, "MQ_RECIPIENT", DbType.String, Obj.MailQueueRecipent);
            database.AddInParameter(command, "MQ_SUBJECT", DbType.String, Obj.MailQueueSubject);
            database.AddInParameter(command, "MQ_BODY", DbType.String, Obj.MailQueueBody);
            database.AddInParameter(command, "MQ_EXPIRY", DbType.DateTime, Obj.MailQueueExpiry);
            database.AddInParameter(command, "ENTEREDBY", DbType.String, Obj.MailQueueEnteredBy);
            // ExecuteNonQuery opens a connection for this one command and returns the rows
            // affected, 1 for a successful insert; a database error propagates as an exception.
            return database.ExecuteNonQuery(command);
        }
    }
}
