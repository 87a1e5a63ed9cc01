/*
 * Turns an envelope whose master is an EmailsSchema into rows in the admin mail queue, each with
 * status "Pending" and an expiry one month out. GenerateEmails looks up applicants or employees
 * from a comma-separated id list and fetches the latest document for a template and key value. It
 * then queues that letter once per recipient. SendEmailToEmployees queues one message straight
 * from the schema's fields, and GenerateEmails_ByDocId resolves both addresses from employee ids
 * first. Id lists pass through SplitIds, GetParameterList and AddIdParameters, which must share
 * one array so that placeholders and values line up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.SERVICES.EMAIL.CORE;
using TORSADEX.HR.ADMIN.CORE;
using TORSADEX.HR.ADMIN.BUSINESSLOGIC;

namespace TORSADEX.HR.SERVICES.EMAIL.DATA
{
    class EmailsData : IDBEmails
    {
        #region Standard DB Operations
        public int Activate(IEnvelope _envelope)
        {
            int lvReturnValue = 0;
            return lvReturnValue;
        }

        public int Deactivate(IEnvelope _envelope)
        {
            int lvReturnValue = 0;
            return lvReturnValue;
        }

        public int Create(IEnvelope _envelope)
        {
            int lvReturnValue = 0;
            return lvReturnValue;
        }

        public int Update(IEnvelope _envelope)
        {
            int lvReturnValue = 0;
            return lvReturnValue;
        }

        public int Delete(IEnvelope _envelope)
        {
            int lvReturnValue = 0;
            return lvReturnValue;
        }

        public IEnvelope SelectByID(IEnvelope _envelope)
        {
            IEnvelope returnValue = null;
            return returnValue;
        }

        public IEnvelope SelectAll(RecordStatus _status)
        {
            IEnvelope returnValue = null;
            return returnValue;
        }
        #endregion

        /// <summary>
        /// Returns -1 when the case or ids are blank, when no recipient or document rows come back,
        /// or when an insert throws. Otherwise it returns 1, even if every row was skipped.
        /// </summary>
        public int GenerateEmails(IEnvelope _Envelope)
        {
            IBLOperations adminMailQueue = ADMIN.BUSINESSLOGIC.AdminBLFactory.GetAdminMailQueue();
            EmailsSchema Obj = _Envelope.GetMaster() as EmailsSchema;
            AdminMailQueueSchema AdminMailQueueObj = new AdminMailQueueSchema();
            DataSet ds = new DataSet();
            DataSet dsdocuments = new DataSet();
            DataView dvfilter = new DataView();
            IEnvelope envMaster = new Envelope();
            String lvRecipentId;
            String lvCase, lvrecipientids;
            int lvtemplateId ;
            String lvDocKeyValue;
            string exceptionMessage ;
            String Recipent = "";
            String Subject = "";
            String Letter = "";
            int lvIndex,lvdocindex,inscount = 0; 

            lvCase = Obj.Case;
            lvrecipientids = Obj.RecipientIds;
            Subject = Obj.Subject;
            lvtemplateId = Obj.TemplateId;
            lvDocKeyValue = Obj.DocKeyValue;

            // The null tests must come before the ToLower calls below, which would throw on a null
            // case.
            if((lvCase == null) || (lvCase.Trim() == "") || (lvrecipientids == null) || (lvrecipientids.Trim() == ""))
            {
                return -1;
            }
            // Matching ignores case, so "employees" also matches. Any other case leaves ds as the
            // new empty DataSet, which has no tables, so the check below returns -1.
            if (lvCase.ToLower() == "Applicants".ToLower())
            {
                ds = GetApplicants(lvrecipientids);
            }
            else if (lvCase.ToLower() == "Employees".ToLower())
            {
                ds = GetEmployees(lvrecipientids);
            }

            // The document query runs even when no recipient branch matched.
            dsdocuments = GetDocumentsByDocKeyValue(lvtemplateId,lvDocKeyValue);
            // dsdocuments.Tables[0] is read without a table-count check, so this relies on the
            // query always returning one table.
            if ( (ds.Tables.Count < 1) || (ds.Tables[0].Rows.Count < 1) || (dsdocuments.Tables[0].Rows.Count < 1) )
            {
                return -1;
            }
            // DataView.Find needs Sort set on the searched column, so the view is sorted by
            // DOC_KEYVALUES first.
            dvfilter = dsdocuments.Tables[0].DefaultView;
            dvfilter.Sort = "DOC_KEYVALUES";

            for (lvIndex = 0; lvIndex <= ds.Tables[0].Rows.Count - 1; ++lvIndex)
            {
                // A database null arrives as DBNull, which is not C# null but gives "" from
                // ToString. The second test is what skips null ids.
                if (ds.Tables[0].Rows[lvIndex]["RECIPIENT_ID"] != null
                     && ds.Tables[0].Rows[lvIndex]["RECIPIENT_ID"].ToString() != "")
                {
                    lvRecipentId = ds.Tables[0].Rows[lvIndex]["RECIPIENT_ID"].ToString();
                }
                else
                    continue;

                if (ds.Tables[0].Rows[lvIndex]["RECIPIENT_EMAIL"] != null
                     && ds.Tables[0].Rows[lvIndex]["RECIPIENT_EMAIL"].ToString() != "")
                {
                    Recipent = ds.Tables[0].Rows[lvIndex]["RECIPIENT_EMAIL"].ToString();
                }
                else
                    continue;
                
                // The same key value is searched on every pass, so every recipient receives the
                // same letter.
                lvdocindex = dvfilter.Find(lvDocKeyValue);
                // A row whose letter column is blank or null skips this recipient and queues
                // nothing for it.
                if (lvdocindex >= 0)
                {
                    if (dvfilter.Table.Rows[lvdocindex]["DOC_LETTER"] != null
                     && dvfilter.Table.Rows[lvdocindex]["DOC_LETTER"].ToString() != "")
                    {
                        Letter = dvfilter.Table.Rows[lvdocindex]["DOC_LETTER"].ToString();
                    }
                    else
                        continue;
                }
                
                // AdminMailQueueObj and envMaster are reused across iterations, so each field must
                // be reassigned here before every insert.
                AdminMailQueueObj.MailQueueID = Guid.NewGuid().ToString();
                // The date is today at midnight, but the expiry comes from DateTime.Now. For
                // example, a call at 14:30 stores today's midnight as the date and 14:30 one
                // calendar month later as the expiry.
                AdminMailQueueObj.MailQueueDate = DateTime.Today;
                AdminMailQueueObj.MailQueueStatus = "Pending";
                AdminMailQueueObj.MailQueueRecipent = Recipent;
                AdminMailQueueObj.MailQueueSubject = Subject;
                AdminMailQueueObj.MailQueueBody = Letter;
                AdminMailQueueObj.MailQueueExpiry = DateTime.Now.AddMonths(1);
                // The first failing insert ends the loop with -1. Rows already inserted during
                // this call are not undone here.
                try
                {
                    envMaster.SetMaster(AdminMailQueueObj);
                    inscount = adminMailQueue.Insert(envMaster);
                }
                catch (Exception ex)
                {
                    exceptionMessage = Utilities.GetExceptionMessage(ex.Message);
                    return -1;
                }
            }
            return 1;
        }

        /// <summary>
        /// The RECIPIENT_ID, RECIPIENT_NAME and RECIPIENT_EMAIL aliases let GenerateEmails read
        /// applicants and employees through the same column names. With no usable ids the clause
        /// becomes IN (NULL), which matches nothing, so the result is one table with zero rows.
        /// </summary>
        public DataSet GetApplicants(String RecipientIds)
        {
           // The overload without a name returns the default database configured for Enterprise
           // Library.
           Database database = DatabaseFactory.CreateDatabase();
            String[] ids = SplitIds(RecipientIds);
            String sql = 
            " SELECT RECT_CANDIDATE.CND_ID As RECIPIENT_ID, " +
            "        RECT_CANDIDATE.CND_NAME As RECIPIENT_NAME, " +
            "        RECT_CANDIDATE.CND_EMAIL As RECIPIENT_EMAIL " +
            "   FROM RECT_CANDIDATE  " +
            "  WHERE ( RECT_CANDIDATE.CND_ID IN ( " + GetParameterList(database, ids) + " ) )";
            
            // The SQL already holds placeholders built from ids, and AddIdParameters must receive
            // that same array so that each ID index gets its value.
            DbCommand command = database.GetSqlStringCommand(sql);
            AddIdParameters(database, command, ids);
            DataSet result = database.ExecuteDataSet(command);
            return result;

        }
        /// <summary>
        /// Same shape as GetApplicants, reading SETUP_EMPLOYEE. GenerateEmails_ByDocId uses it for
        /// both recipient and sender ids.
        /// </summary>
        public DataSet GetEmployees(String RecipientIds)
        {
            Database database = DatabaseFactory.CreateDatabase();
            String[] ids = SplitIds(RecipientIds);
            String sql =
            " SELECT SETUP_EMPLOYEE.EMP_ID As RECIPIENT_ID, " +
            "        SETUP_EMPLOYEE.EMP_FIRSTNAME As RECIPIENT_NAME, " +
            "        SETUP_EMPLOYEE.EMP_EMAIL As RECIPIENT_EMAIL " +
            "   FROM SETUP_EMPLOYEE  " +
            "  WHERE ( SETUP_EMPLOYEE.EMP_ID IN ( " + GetParameterList(database, ids) + " ) )";

            DbCommand command = database.GetSqlStringCommand(sql);
            AddIdParameters(database, command, ids);
            DataSet result = database.ExecuteDataSet(command);
            return result;

        }
       
        /// <summary>
        /// Returns only the highest DOC_ID of the template for each key value, so regenerating a
        /// letter replaces the older version here.
        /// </summary>
        public DataSet GetDocumentsByDocKeyValue(int TemplateId,String _DocKeyValue)
        {
            Database database = DatabaseFactory.CreateDatabase();
            // TemplateId is an int, so its concatenation adds only digits and an optional minus
            // sign. A single parameter inside IN acts as equality, so a comma-separated key list
            // is compared as one string.
            String sql ="     SELECT *   "+
                        "   FROM RPT_DOCUMENT   "+
                        "  WHERE ( RPT_DOCUMENT.DOC_KEYVALUES In( "+ database.BuildParameterName("DOC_KEYVALUE") +" ) ) And "+
                        "        ( RPT_DOCUMENT.TMPLT_ID = "+ TemplateId +" ) And "+
                        "        ( RPT_DOCUMENT.DOC_ID = ( SELECT Max( DOC_ID )  "+
                        "                                    FROM RPT_DOCUMENT A "+
                        "                                   WHERE A.Doc_KeyValues = RPT_DOCUMENT.Doc_KeyValues And A.TMPLT_ID = RPT_DOCUMENT.TMPLT_ID ) ) "+
                        "   ORDER BY DOC_NUMBER ";

            DbCommand command = database.GetSqlStringCommand(sql);
            database.AddInParameter(command, "DOC_KEYVALUE", DbType.String, _DocKeyValue);
            DataSet result = database.ExecuteDataSet(command);
            return result;

        }

        /// <summary>
        /// The envelope's master must be an EmailsSchema. Otherwise Obj is null, and the property
        /// reads throw before the try block. No address lookup is done here: the sender, recipient,
        /// subject and body are queued exactly as given.
        /// </summary>
        public int SendEmailToEmployees(IEnvelope _Envelope)
        {
            IBLOperations adminMailQueue = ADMIN.BUSINESSLOGIC.AdminBLFactory.GetAdminMailQueue();
            EmailsSchema Obj = _Envelope.GetMaster() as EmailsSchema;
            AdminMailQueueSchema AdminMailQueueObj = new AdminMailQueueSchema();
            IEnvelope envMaster = new Envelope();
            // The -1 is always replaced by Insert's result, or the catch returns -1 first.
            int inscount = -1;
            
            AdminMailQueueObj.MailQueueID = Guid.NewGuid().ToString();
            AdminMailQueueObj.MailQueueDate = DateTime.Today;
            AdminMailQueueObj.MailQueueStatus = "Pending";
            AdminMailQueueObj.MailQueueFrom = Obj.EmailFrom;
            AdminMailQueueObj.MailQueueRecipent = Obj.RecipientEmail;
            AdminMailQueueObj.MailQueueSubject = Obj.Subject;
            AdminMailQueueObj.MailQueueBody = Obj.EmailBody;
            AdminMailQueueObj.MailQueueExpiry = DateTime.Now.AddMonths(1);

            try
            {
                envMaster.SetMaster(AdminMailQueueObj);
                inscount = adminMailQueue.Insert(envMaster);
            }
            catch (Exception ex)
            {
                String exceptionMessage = Utilities.GetExceptionMessage(ex.Message);
                return -1;
            }
            return inscount;
        }


        /// <summary>
        /// Queues one message from the first looked-up sender to the first looked-up recipient. Any
        /// case other than "Employees" leaves dsemployees with no tables and returns -1.
        /// </summary>
        public int GenerateEmails_ByDocId(IEnvelope _Envelope)
        {
            IBLOperations adminMailQueue = ADMIN.BUSINESSLOGIC.AdminBLFactory.GetAdminMailQueue();
            IEnvelope envMaster = new Envelope();
            AdminMailQueueSchema AdminMailQueueObj = new AdminMailQueueSchema();
            EmailsSchema Obj = _Envelope.GetMaster() as EmailsSchema;
            DataSet dsemployees = new DataSet();
            String lvCase;
            String Recipent = "";
            String Sender = "";
            int inscount = 0;

            // Only "Employees" is handled, so recipient and sender ids must both be employee ids.
            lvCase = Obj.Case;

            if ((lvCase == null) || (lvCase.Trim() == ""))
            {
                return -1;
            }

            if (lvCase.ToLower() == "Employees".ToLower())
            {
                dsemployees = GetEmployees(Obj.RecipientIds);
            }

            // If the recipient ids match no employee, nothing is queued.
            if (dsemployees.Tables.Count < 1 || dsemployees.Tables[0].Rows.Count < 1)
            {
                return -1;
            }
            // Only the first row is used, so with several recipient ids only the first row the
            // query returns receives the message.
            if (dsemployees.Tables[0].Rows[0]["RECIPIENT_EMAIL"] != null
                     && dsemployees.Tables[0].Rows[0]["RECIPIENT_EMAIL"].ToString() != "")
            {
                Recipent = dsemployees.Tables[0].Rows[0]["RECIPIENT_EMAIL"].ToString();
            }

            // dsemployees is overwritten here, so the recipient address must already be read
            // before this lookup.
            if (lvCase.ToLower() == "Employees".ToLower())
            {
                dsemployees = GetEmployees(Obj.SenderIds);
            }

            if (dsemployees.Tables.Count < 1 || dsemployees.Tables[0].Rows.Count < 1)
            {
                return -1;
            }
            // As with the recipient, only the first sender row is used.
            if (dsemployees.Tables[0].Rows[0]["RECIPIENT_EMAIL"] != null
                     && dsemployees.Tables[0].Rows[0]["RECIPIENT_EMAIL"].ToString() != "")
            {
                Sender = dsemployees.Tables[0].Rows[0]["RECIPIENT_EMAIL"].ToString();
            }

            AdminMailQueueObj.MailQueueID = Guid.NewGuid().ToString();
            AdminMailQueueObj.MailQueueDate = DateTime.Today;
            AdminMailQueueObj.MailQueueStatus = "Pending";
            AdminMailQueueObj.MailQueueFrom = Sender;
            AdminMailQueueObj.MailQueueRecipent = Recipent;
            AdminMailQueueObj.MailQueueSubject = Obj.Subject;
            // Of the three senders, only this one records who entered the mail.
            AdminMailQueueObj.MailQueueEnteredBy = Obj.UserID;
            AdminMailQueueObj.MailQueueBody = Obj.EmailBody;
            AdminMailQueueObj.MailQueueExpiry = DateTime.Now.AddMonths(1);
            try
            {
                envMaster.SetMaster(AdminMailQueueObj);
                inscount = adminMailQueue.Insert(envMaster);
            }
            catch
            {
                return -1;
            }
            return inscount;
            
        }

        /// <summary>
        /// Returns every column of the document with this id. The int id is formatted straight into
        /// the SQL, and the command carries no parameters.
        /// </summary>
        public DataSet GetDocuments_ByDocId(Int32 _DocId)
        {
            Database database = DatabaseFactory.CreateDatabase();
            String sql = "     SELECT *   " +
                        "   FROM RPT_DOCUMENT   " +
                        "  WHERE ( RPT_DOCUMENT.DOC_ID = " + _DocId.ToString() +" ) ";

            DataSet result = database.ExecuteDataSet(CommandType.Text, sql);
            return result;

        }

        /// <summary>
        /// Splits on commas, then trims spaces, single quotes and spaces again, dropping empty
        /// pieces. For example, " 'E1', E2 ,,'E3' " gives E1, E2, E3. Null gives an empty array,
        /// and duplicates are kept.
        /// </summary>
        private static String[] SplitIds(String _ids)
        {
            List<String> ids = new List<String>();
            if (_ids != null)
            {
                foreach (String part in _ids.Split(','))
                {
                    String id = part.Trim().Trim('\'').Trim();
                    if (id != "")
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids.ToArray();
        }

        private static String GetParameterList(Database _database, String[] _ids)
        {
            if (_ids.Length < 1)
            {
                return "NULL";
            }
            String[] names = new String[_ids.Length];
            for (int i = 0; i < _ids.Length; i++)
            {
                names[i] = _database.BuildParameterName("ID" + i);
            }
            return String.Join(", ", names);
        }

        /// <summary>
        /// Names follow the same "ID" + index scheme as GetParameterList, so position i in the
        /// array feeds placeholder i. Every value is bound as a string.
        /// </summary>
        private static void AddIdParameters(Database _database, DbCommand _command, String[] _ids)
        {
            for (int i = 0; i < _ids.Length; i++)
            {
                _database.AddInParameter(_command, "ID" + i, DbType.String, _ids[i]);
            }
        }
    }
}
