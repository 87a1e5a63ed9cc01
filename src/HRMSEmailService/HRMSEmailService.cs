/*
 * Runs as a Windows service that drains a database mail queue on a timer and, when enabled, adds
 * assessment reminder mails to that same queue. Each timer tick stops the timer and calls
 * SendAsyncEmail, which reads up to ten 'Pending' rows from ADMIN_MAILQUEUE and the SMTP settings
 * from setup_emailconfig, and hands each valid recipient to ConfigureSMTP for an asynchronous
 * send. The tick then optionally calls PerformanceEmailGeneration and restarts the timer unless
 * the service was stopped or paused. SendCompletedCallback writes 'Sent' after a successful send,
 * and the shared sending set keeps rows still in flight from being sent twice. Database access
 * picks its provider from DBName, which checks which connection string is configured.
 */
#region Namespaces

using System;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Timers;
using System.Net.Mail;
using System.Net;
using System.Text.RegularExpressions;
using System.ComponentModel;

#endregion

namespace HRMSEmailService
{
    /// <summary>
    /// The service object owns one timer and the in-flight set. ServiceBase calls OnStart, OnStop,
    /// OnPause and OnContinue on it, while the Elapsed handler and the SMTP completion callbacks
    /// run on other threads. That is why every read or change of sending happens under a lock.
    /// </summary>
    public class HRMSEmailService : ServiceBase
    {
        #region Variables
        /// <summary>
        /// Read once, when the type is first used. Only the exact text "1" turns on the information
        /// entries that are guarded by this field; a missing key leaves it null, which is unequal
        /// to "1", so they stay off.
        /// </summary>
        static string  _eventLogTag = System.Configuration.ConfigurationSettings.AppSettings["EventLogTag"];
        // Use a System.Timers.Timer instead of a regular Windows Form timer.
        System.Timers.Timer timer = null;
        // False while the service is stopped or paused, so a tick still running does not restart
        // the timer.
        bool polling = true;
        // The MQ_IDs whose asynchronous send has not completed; a poll skips them.
        readonly System.Collections.Generic.HashSet<string> sending = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
        /// <summary>
        /// Reads the poll interval, then creates and starts the timer here, before ServiceBase
        /// calls OnStart, so a tick can arrive as soon as the object exists.
        /// </summary>
        public HRMSEmailService()
        {
            InitializeComponent();

            // A missing servicepollinterval key makes ToString throw on null here, outside the try
            // below, so construction of the service fails.
            string pollInterval = ConfigurationManager.AppSettings["servicepollinterval"].ToString();

            // Fallback of 10000 ms (ten seconds), kept when the configured text does not convert.
            // For example, "abc" keeps ten seconds, while "60000" gives one poll a minute.
            double _pollInterval = 10000;

            try
            {
                _pollInterval = Convert.ToDouble(pollInterval);
            }
            catch (Exception)
            {

            }

            // Tell the Timer to raise the Elapsed event every pollInterval Milliseconds.
            // The servicepollinterval is read from the configuration file.
            timer = new System.Timers.Timer(_pollInterval);
            // The interval given to the Timer above must be greater than zero and no larger than
            // Int32.MaxValue; a configured "0" makes the Timer constructor throw
            // ArgumentException. Elapsed is raised on a thread-pool thread, not on the service's
            // control thread.
            timer.Elapsed += new ElapsedEventHandler(this.ServiceTimer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Sets polling before enabling the timer so the first tick's finally keeps the cycle
        /// going. AutoReset is set back to true because OnStop clears it.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Enable the Timer;
            polling = true;
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Start();
        }

        /// <summary>
        /// Asynchronous sends already handed to SmtpClient are not cancelled here, so their
        /// callbacks may still write 'Sent' to the queue after the service has stopped.
        /// </summary>
        protected override void OnStop()
        {
            // Disable the timer.
            polling = false;
            timer.AutoReset = false;
            // OnStop disables the timer but does not wait for a tick already running, so a send
            // pass may still finish after the stop; that tick does not restart the timer.
            timer.Enabled = false;
        }

        /// <summary>
        /// Callable because InitializeComponent sets CanPauseAndContinue. Clearing polling first
        /// stops a tick that is still running from restarting the timer in its finally.
        /// </summary>
        protected override void OnPause()
        {
            polling = false;
            timer.Stop();
        }
        /// <summary>
        /// Restores polling before Start so the resumed ticks keep restarting the timer. The first
        /// poll after resuming comes one full interval later.
        /// </summary>
        protected override void OnContinue()
        {
            polling = true;
            timer.Start();
        }

        /// <summary>
        /// One poll. SendAsyncEmail runs first. PerformanceEmailGeneration runs only when
        /// SendAsyncEmail returned without throwing, and the reminders it queues as 'Pending' rows
        /// are sent by a later tick, not this one.
        /// </summary>
        private void ServiceTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped while the pass runs, so the gap between passes is the interval
            // plus the time the pass takes. For example, with a 10000 ms interval and a 3 s pass,
            // passes start about 13 s apart.
            timer.Stop();
            try
            {
                SendAsyncEmail();

                // The key is read under this exact name. A missing key, or any value other than
                // "1", skips the reminder pass.
                if (System.Configuration.ConfigurationManager.AppSettings["PerformaceEmail"] != null)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["PerformaceEmail"].ToString() == "1")
                    {

                        PerformanceEmailGeneration();

                    }
                }
            }
            finally
            {
                // The timer is restarted even when a step throws (a failed Oracle read does), unless
                // the service was stopped or paused meanwhile.
                if (polling)
                    timer.Start();
            }
        }
        #region Email
        /// <summary>
        /// Returns "SQLSERVER" when the HRMSConnectionStringSqlServer entry exists, because that
        /// name lacks "ORACLE". Otherwise it takes the HRMSConnectionStringORACLE entry and returns
        /// "ORACLE". The engine is decided by which entry is present, not by the connection
        /// string's contents, and the SQL Server entry wins when both exist.
        /// </summary>
        public static string DBName()
        {
            string connectionStringName = null;
            string providerNameKey = "HRMSConnectionStringSqlServer";

            ConnectionStringSettings connectionString =
                ConfigurationManager.ConnectionStrings[providerNameKey];

            if (connectionString != null)
            {
                connectionStringName = connectionString.Name;
            }
            else
            {
                providerNameKey = "HRMSConnectionStringORACLE";
                connectionString =
                    ConfigurationManager.ConnectionStrings[providerNameKey];

                // When neither entry is configured, connectionString is null here, and reading
                // Name throws NullReferenceException to the caller.
                connectionStringName = connectionString.Name;

            }

            // Contains is case-sensitive, so only a name holding upper-case "ORACLE" selects
            // Oracle; of the two names above, that is the Oracle entry.
            if (connectionStringName.Contains("ORACLE"))
                return "ORACLE";
            else
                return "SQLSERVER";
        } 
        /// <summary>
        /// This is the synchronous SMTP path. One SmtpClient is built for the whole batch from the
        /// first row of setup_emailconfig, and it is disposed once the batch is done.
        /// </summary>
        public void SendEmail()
        {
            DataSet emaildataSet;
            // Reads the same ten pending rows as the asynchronous path, through GetTOPNRecords,
            // which returns null when the SQL Server read fails. The timer tick calls
            // SendAsyncEmail, not this method.
            emaildataSet=GetTOPNRecords();
            
            // The entry reports the number of rows read, or the null case, before any mail is
            // sent.
            if (_eventLogTag == "1")
            {
                string message = string.Empty;
                EventLogHelper _eventLog;
                _eventLog = new EventLogHelper();
                _eventLog.ApplicationName = "TORSADEX Email Service";
                _eventLog.PageName = "EmailService.cs";
                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                _eventLog.MethodName = "SendEmail";
                if (emaildataSet != null)
                    message = "Select Top 10 rows --> received " + emaildataSet.Tables[0].Rows.Count;
                else message = "Select Top 10 rows --> Dataset is null in case of getting 10 records from table cause error.";
                
                _eventLog.Message = message;

                _eventLog.createEventLogForInformation();

                _eventLog.Dispose();
                _eventLog = null;
            }

            if (emaildataSet != null)
            {
                // The settings come from the first row of setup_emailconfig. When that table has
                // no rows, Rows[0] throws IndexOutOfRangeException here, before the loop, and no
                // queue row's status changes.
                DataSet data = GetData();
                string ServerName = data.Tables[0].Rows[0]["SMTP_SERVER"].ToString();
                // The host is fixed for the whole batch. Port, SSL and credentials are set again
                // on every row from the same settings row, so every row sends with identical
                // settings.
                SmtpClient serv = new SmtpClient(ServerName);
                foreach (DataRow datarow in emaildataSet.Tables[0].Rows)
                {
                    try
                    {
                        string msg = datarow["MQ_Body"].ToString();

                        string fromEmailAddress = data.Tables[0].Rows[0]["EMAIL"].ToString();
                        string replyToEmailAddress = data.Tables[0].Rows[0]["REPLY_TO"].ToString();
                        string userPassword = data.Tables[0].Rows[0]["EMAIL_PASSWORD"].ToString();
                        string userDisplayName = data.Tables[0].Rows[0]["DISPLAY_NAME"].ToString();
                        string toEmail = datarow["MQ_Recipient"].ToString();
                        string subject = datarow["MQ_Subject"].ToString();
                        string port = data.Tables[0].Rows[0]["PORT"].ToString();
                        string isSSL = data.Tables[0].Rows[0]["ENABLE_SSL"].ToString();
                        string userName = data.Tables[0].Rows[0]["USER_NAME"].ToString();
                        // IsEmail decides between sending and marking 'Wrong Email Address'. An
                        // empty recipient, which is what a DBNull column gives through ToString,
                        // fails the check.
                        if (IsEmail(datarow["MQ_Recipient"].ToString()))
                        {
                            MailMessage objMessage = new MailMessage();
                            objMessage.To.Add(toEmail);
                            objMessage.From = new MailAddress(fromEmailAddress, userDisplayName);
                            objMessage.Subject = subject;
                            objMessage.Body = msg;
                            // On this path the login name is set to the From address; the
                            // asynchronous path builds its login from USER_NAME and DOMAIN_NAME
                            // instead.
                            userName = fromEmailAddress;
                            NetworkCredential basicCredentials = new NetworkCredential(userName, userPassword);
                            if (_eventLogTag == "1")
                            {
                                EventLogHelper _eventLog;
                                _eventLog = new EventLogHelper();
                                _eventLog.ApplicationName = "TORSADEX Email Service";
                                _eventLog.PageName = "EmailService.cs";
                                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                                _eventLog.MethodName = "Make Smtp object";

                                string message = "Check Smtp Method created " + serv;
                                _eventLog.Message = message;

                                _eventLog.createEventLogForInformation();

                                _eventLog.Dispose();
                                _eventLog = null;
                            }
                            // ENABLE_SSL must be exactly "1" to turn SSL on. Any other text,
                            // including "true" or "True", sends without SSL.
                            if (isSSL == "1")
                            {
                                serv.EnableSsl = true;
                                serv.UseDefaultCredentials = false;
                            }
                            else
                            {
                                serv.EnableSsl = false;
                                serv.UseDefaultCredentials = false;
                            }

                            serv.Credentials = basicCredentials;

                            objMessage.IsBodyHtml = true;
                            // int.Parse throws on an empty or non-numeric PORT. The catch below
                            // then writes that error into the row's status instead of sending.
                            serv.Port = int.Parse(port);

                            // Send blocks until the server accepts or rejects the message. A
                            // rejection throws into the catch, so 'Sent' below is written only
                            // after a hand-off that did not throw.
                            serv.Send(objMessage);

                            // Single quotes in MQ_ID are doubled so the value stays one SQL string
                            // literal; for example, a'b becomes a''b. ExecuteQuery gives 0 when
                            // the update fails, and the row then stays 'Pending' and is read again
                            // by the next query for pending rows.
                            int k = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='Sent' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                        }
                        else
                        {
                            int u = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='Wrong Email Address' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                        
                        }
                    }

                    catch (Exception ex)
                    {


                        String strStackTrace = ex.StackTrace;
                        // The status column receives the message, the innermost exception's
                        // message and the stack trace, each with its quotes doubled. The row then
                        // leaves 'Pending' and is not picked up again, unless this update itself
                        // fails and the row keeps its old status.
                        int l = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='" + ex.Message.Replace("'", "''") + " ---InnerException:  " + ex.GetBaseException().Message.Replace("'", "''") + " ---StackTrace:" + strStackTrace.Replace("'", "''") + "' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                    }
                }
                serv.Dispose();
            }
        }


        /// <summary>
        /// Sends the pending rows through Exchange Web Services instead of SMTP. The endpoint is
        /// found by autodiscover from the EMAIL column rather than from SMTP_SERVER and PORT.
        /// </summary>
        public void SendEmailForExchangeServer()
        {
            DataSet emaildataSet;
            emaildataSet = GetTOPNRecords();

            if (_eventLogTag == "1")
            {
                string message = string.Empty;
                EventLogHelper _eventLog;
                _eventLog = new EventLogHelper();
                _eventLog.ApplicationName = "TORSADEX Email Service";
                _eventLog.PageName = "EmailService.cs";
                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                _eventLog.MethodName = "SendEmail";
                if (emaildataSet != null)
                    message = "Select Top 10 rows --> received " + emaildataSet.Tables[0].Rows.Count;
                else message = "Select Top 10 rows --> Dataset is null in case of getting 10 records from table cause error.";
                
                _eventLog.Message = message;

                _eventLog.createEventLogForInformation();

                _eventLog.Dispose();
                _eventLog = null;
            }

            // Unlike SendEmail, this path checks that the settings have at least one table before
            // the loop. A settings table with no rows still throws inside the per-row try, and
            // that error is written into each row's status.
            DataSet data = GetData();

            if (emaildataSet != null && data.Tables.Count > 0)
            {
                foreach (DataRow datarow in emaildataSet.Tables[0].Rows)
                {
                    try
                    {
                        string msg = datarow["MQ_Body"].ToString();

                        string fromEmailAddress = data.Tables[0].Rows[0]["EMAIL"].ToString();
                        string replyToEmailAddress = data.Tables[0].Rows[0]["REPLY_TO"].ToString();
                        string userPassword = data.Tables[0].Rows[0]["EMAIL_PASSWORD"].ToString();
                        string userDisplayName = data.Tables[0].Rows[0]["DISPLAY_NAME"].ToString();
                        string toEmail = datarow["MQ_Recipient"].ToString();
                        string subject = datarow["MQ_Subject"].ToString();
                        if (IsEmail(datarow["MQ_Recipient"].ToString()))
                        {
                            Microsoft.Exchange.WebServices.Data.ExchangeService service = new Microsoft.Exchange.WebServices.Data.ExchangeService();
                            // AutodiscoverUrl runs once per row, which is a network lookup for
                            // each message. When the lookup fails it throws, and the catch records
                            // the error as that row's status.
                            service.AutodiscoverUrl(fromEmailAddress);
                            Microsoft.Exchange.WebServices.Data.EmailMessage email = new Microsoft.Exchange.WebServices.Data.EmailMessage(service);
                            email.Subject = subject;
                            email.Body = msg;
                            email.ToRecipients.Add(toEmail);
                            // Save stores the message in the mailbox as a draft; SendAndSaveCopy
                            // then sends it and keeps a copy in Sent Items.
                            email.Save();
                            email.SendAndSaveCopy();

                            int k = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='Sent' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                        }
                        else
                        {
                            int u = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='Wrong Email Address' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                        
                        }
                    }

                    catch (Exception ex)
                    {
                        // Here the status holds the message and the full inner exception text,
                        // where SendEmail writes the base exception's message and the stack trace.
                        int l = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='" + ex.Message.Replace("'", "''") + " - " + (ex.InnerException != null ? ex.InnerException.ToString().Replace("'", "''") : string.Empty) + "' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                    }
                }
            }
        }
        /// <summary>
        /// Get HRMS Connection string and returns it.
        /// </summary>
        /// <returns></returns>
        static string GetHRMSConnection()
        {
            // Chooses the connection string with the same keys, in the same order, as DBName, so
            // the provider DBName selects gets the matching string. With neither entry present,
            // reading ConnectionString on null throws.
            string connectionString = null;

            string providerNameKey = "HRMSConnectionStringSqlServer";

            ConnectionStringSettings connection =
                ConfigurationManager.ConnectionStrings[providerNameKey];

            if (connection != null)
            {
                connectionString = connection.ConnectionString;
            }
            else
            {
                providerNameKey = "HRMSConnectionStringORACLE";
                connection =
                    ConfigurationManager.ConnectionStrings[providerNameKey];

                connectionString = connection.ConnectionString;

            }

            return connectionString;
        }
        /// <summary>
        /// Runs a query on the provider named by DBName. It returns the filled DataSet, or null
        /// when Fill throws or no branch matches the engine name. Errors are not reported;
        /// GetPendingEmp turns the null into its own null result.
        /// </summary>
        public DataSet GetHRMSDataSet(string sql)
        {
            DataSet dataSet = new DataSet();

            if ((DBName() == "SQLSERVER"))
            {
                SqlDataAdapter dataAdapter = new SqlDataAdapter();

                // Create an instance of the SqlConnection object
                // using the connection string from the configuration file.
                SqlConnection dataConnection = new SqlConnection(GetHRMSConnection());

                // Create an instance of the SqlCommand object using the
                // SQL statement and Connection object.
                SqlCommand dataCommand = new SqlCommand(sql, dataConnection);

                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {

                    // Fill opens the closed connection itself and closes it again afterwards,
                    // which is why no Open or Close call appears in these branches.
                    dataAdapter.Fill(dataSet);
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch (Exception)
                {
                    dataSet = null;
                }
            }
            else if ((DBName() == "MYSQL"))
            {
                OdbcDataAdapter dataAdapter = new OdbcDataAdapter();
                OdbcConnection dataConnection = new OdbcConnection(GetHRMSConnection());
                OdbcCommand dataCommand = new OdbcCommand(sql, dataConnection);

                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {

                    dataAdapter.Fill(dataSet);
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch (Exception)
                {
                    dataSet = null;
                }
            }
            else if ((DBName() == "ORACLE"))
            {
                OracleDataAdapter dataAdapter = new OracleDataAdapter();
                OracleConnection dataConnection = new OracleConnection(GetHRMSConnection());
                OracleCommand dataCommand = new OracleCommand(sql, dataConnection);
                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {
                    dataAdapter.Fill(dataSet);
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch (Exception)
                {
                    dataSet = null;
                }
            }

            return null;
        }
        /// <summary>
        /// Reads at most ten 'Pending' queue rows, using the row-limit syntax of the engine that
        /// DBName reports. A SQL Server failure is logged when the tag is "1" and gives null. An
        /// Oracle failure is not caught and reaches the caller. No ORDER BY is given, so when more
        /// than ten rows are pending, the database picks which ten come back.
        /// </summary>
        public DataSet GetTOPNRecords()
        {
            if (_eventLogTag == "1")
            {
                EventLogHelper _eventLog;
                _eventLog = new EventLogHelper();
                _eventLog.ApplicationName = "TORSADEX Email Service";
                _eventLog.PageName = "EmailService.cs";
                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                _eventLog.MethodName = "Check Database Connection";
                string message = "Get topNRecords";
                
                _eventLog.Message = message;

                _eventLog.createEventLogForInformation();

                _eventLog.Dispose();
                _eventLog = null;
            }
            string sql = string.Empty;
            // dbName is compared upper-cased below; the values DBName returns are already
            // upper-case.
            string dbName = DBName();
            
            DataSet dataSet = new DataSet();

               if (_eventLogTag == "1")
            {
                EventLogHelper _eventLog;
                _eventLog = new EventLogHelper();
                _eventLog.ApplicationName = "TORSADEX Email Service";
                _eventLog.PageName = "EmailService.cs";
                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                _eventLog.MethodName = "Check Database Connection";
                string message = "Get database name" + dbName ;
                
                _eventLog.Message = message;

                _eventLog.createEventLogForInformation();

                _eventLog.Dispose();
                _eventLog = null;
            }
            if ((dbName.ToUpper() == "SQLSERVER"))
            {
             // TOP 10 caps one pass at ten messages. For example, 25 pending rows need three ticks
             // to be reached, provided the rows read earlier have left 'Pending' by then.
             sql = "SELECT TOP 10 * FROM ADMIN_MAILQUEUE WHERE MQ_STATUS = 'Pending'";
                if (_eventLogTag == "1")
            {
                EventLogHelper _eventLog;
                _eventLog = new EventLogHelper();
                _eventLog.ApplicationName = "TORSADEX Email Service";
                _eventLog.PageName = "EmailService.cs";
                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                _eventLog.MethodName = "Check Database Connection";
                string message = "Query " + sql;
                
                _eventLog.Message = message;

                _eventLog.createEventLogForInformation();

                _eventLog.Dispose();
                _eventLog = null;
            }
                SqlDataAdapter dataAdapter = new SqlDataAdapter();

                // Create an instance of the SqlConnection object
                // using the connection string from the configuration file.
                SqlConnection dataConnection = new SqlConnection(GetHRMSConnection());

                // Create an instance of the SqlCommand object using the
                // SQL statement and Connection object.
                SqlCommand dataCommand = new SqlCommand(sql, dataConnection);

                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {
                    
                    dataAdapter.Fill(dataSet);
                    
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch (Exception ex)
                {
                     if (_eventLogTag == "1")
            {
                EventLogHelper _eventLog;
                _eventLog = new EventLogHelper();
                _eventLog.ApplicationName = "TORSADEX Email Service";
                _eventLog.PageName = "EmailService.cs";
                _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
                _eventLog.MethodName = "Check Database Connection";
                string message = "DB Conection " +ex.Message;
                
                _eventLog.Message = message;

                _eventLog.createEventLogForInformation();

                _eventLog.Dispose();
                _eventLog = null;
            }
                    // Null, rather than an empty DataSet, tells the callers the read failed. They
                    // skip their loops, and the rows stay 'Pending' for the next tick.
                    dataSet = null;
                }
            }
            else if ((dbName.ToUpper() == "MYSQL"))
            {
                // The same ten-row cap in LIMIT form, through the ODBC provider.
                sql = "SELECT * FROM ADMIN_MAILQUEUE WHERE MQ_STATUS = 'Pending' LIMIT 10";

                OdbcDataAdapter dataAdapter = new OdbcDataAdapter();
                OdbcConnection dataConnection = new OdbcConnection(GetHRMSConnection());
                OdbcCommand dataCommand = new OdbcCommand(sql, dataConnection);

                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {

                    dataAdapter.Fill(dataSet);
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch (Exception)
                {
                    dataSet = null;
                }


            }
            else if ((dbName.ToUpper() == "ORACLE"))
            {
                // ROWNUM <= 10 caps the Oracle read. On this path the connection is opened
                // explicitly and closed inside the try.
                sql = "select * from ADMIN_MAILQUEUE where MQ_STATUS = 'Pending' AND ROWNUM <= 10";

                OracleConnection dataConnection = new OracleConnection();
                dataConnection.ConnectionString = GetHRMSConnection();
                OracleCommand dataCommand = new OracleCommand(sql, dataConnection);

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {
                    // An exception from Open or Fill is not caught in this method. The finally
                    // disposes the command and the connection, and the exception then reaches
                    // SendAsyncEmail and the timer tick.
                    dataConnection.Open();
                    OracleDataAdapter da = new OracleDataAdapter(dataCommand);
                    da.Fill(dataSet);
                    dataCommand.Connection.Close();
                    

                }
                finally
                {
                    if (dataCommand != null) dataCommand.Dispose();
                    dataConnection.Dispose();
                }
                    try
                    {
                        return dataSet;
                    }
                    catch (Exception)
                    {
                        dataSet = null;
                    }
               
            }
            else if ((dbName.ToUpper() == "SYBASE"))
            {
                // SET rowcount 10 limits the SELECT that follows it in the same batch to ten rows.
                sql = "SET rowcount 10 SELECT * FROM ADMIN_MAILQUEUE WHERE MQ_STATUS = 'Pending'";

                OdbcDataAdapter dataAdapter = new OdbcDataAdapter();
                OdbcConnection dataConnection = new OdbcConnection(GetHRMSConnection());
                OdbcCommand dataCommand = new OdbcCommand(sql, dataConnection);

                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {

                    dataAdapter.Fill(dataSet);
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch (Exception)
                {
                    dataSet = null;
                }

            }

            // Reached after a caught failure in a branch that returns nothing, or when the engine
            // name matches no branch.
            return null;
        } 
        /// <summary>
        /// Execute the query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public int ExecuteQuery(string query)
        {
            // Every exception from the update, including a failed connection open, is swallowed
            // and reported as 0 affected rows. That is the same value a WHERE clause matching
            // nothing gives.
            try
            {
                return InsertUpdateDeleteInHRMSDataTable(query);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Insert and Update records in HRMS Databse Table corresponding to the Connectionstring
        /// and Returns no. of records Updated
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int InsertUpdateDeleteInHRMSDataTable(string sql)
        {
            // Executes one statement on the engine DBName reports and returns ExecuteNonQuery's
            // count. Unlike ExecuteQuery, it lets exceptions through; InsertPendingEmpQuery,
            // InsertPendingEmpQueryGeneral and UPDATEFLAG catch them and return 2.
            string dbName = DBName();

            int rowsAffected = 0;
            if ((dbName.ToUpper() == "SQLSERVER"))
            {
                SqlConnection dataConnection = new SqlConnection(GetHRMSConnection());
                SqlCommand dataCommand = new SqlCommand(sql, dataConnection);
                // Open runs before the try, so a failed open throws straight to the caller. Once
                // the connection is open, the finally closes it even when the statement fails.
                dataCommand.Connection.Open();
                try
                {
                    rowsAffected = dataCommand.ExecuteNonQuery();
                }
                finally
                {
                    dataCommand.Connection.Close();
                }

                return rowsAffected;
            }
            else if ((dbName.ToUpper() == "MYSQL"))
            {
                OdbcConnection dataConnection = new OdbcConnection(GetHRMSConnection());
                OdbcCommand dataCommand = new OdbcCommand(sql, dataConnection);
                dataCommand.Connection.Open();
                try
                {
                    rowsAffected = dataCommand.ExecuteNonQuery();
                }
                finally
                {
                    dataCommand.Connection.Close();
                }
                return rowsAffected;
            }
            else if ((dbName.ToUpper() == "ORACLE"))
            {
                OracleConnection dataConnection = new OracleConnection(GetHRMSConnection());
                OracleCommand dataCommand = new OracleCommand(sql, dataConnection);
                dataCommand.Connection.Open();
                try
                {
                    rowsAffected = dataCommand.ExecuteNonQuery();
                }
                finally
                {
                    dataCommand.Connection.Close();
                }
                return rowsAffected;
            }
            // For an engine name that matches no branch, nothing is executed and 0 is returned.
            return rowsAffected;
        }

        #region validate Email Address
        /// <summary>
        /// To Validate Email Address
        /// </summary>
        /// <param name="Email"></param>
        /// <returns></returns>
        public bool IsEmail(string Email)
        {
            // The local part is made of letters, digits and the listed symbols, with single dots
            // between runs. It is followed by '@' and one or more dot-separated labels that start
            // and end with a letter or digit. IgnoreCase lets upper-case letters match the a-z
            // ranges.
            string emailPattern = @"[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";
            Regex emailregex = new Regex(emailPattern, RegexOptions.IgnoreCase);
            if (emailregex.IsMatch(Email))
                return true;
            return false;
        }
        #endregion

        /// <summary>
        /// To Create LogFile for Data
        /// </summary>
        /// <param name="logText"></param>
        private void CreatHRMSErrorLogFile(string logText)
        {

            StreamWriter sw = null;

            try
            {
                // Appends a line to LogFile.txt in the service's base directory, prefixed with the
                // local time in the current culture's format. The file is created on first use,
                // and any I/O error is dropped.
                sw = new StreamWriter(System.AppDomain.CurrentDomain.BaseDirectory + "\\LogFile.txt", true);
                sw.WriteLine(DateTime.Now.ToString() + ": " + logText);
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens a connection to the engine that DBName reports. A successful open is written to
        /// LogFile.txt for the ODBC and Oracle branches only, and any failure is swallowed without
        /// a log line.
        /// </summary>
        private void CheckHRMSDBConnection()
        {
            try
            {
                string dbName = DBName();

                if ((dbName.ToUpper() == "SQLSERVER"))
                {
                    SqlConnection dataConnection = new SqlConnection(GetHRMSConnection());
                    dataConnection.Open();
                }
                else if ((dbName.ToUpper() == "MYSQL"))
                {
                    OdbcConnection dataConnection = new OdbcConnection(GetHRMSConnection());
                    dataConnection.Open();
                    CreatHRMSErrorLogFile("Connection stablished successfully.");
                }
                else if ((dbName.ToUpper() == "ORACLE"))
                {
                    OracleConnection dataConnection = new OracleConnection(GetHRMSConnection());
                    dataConnection.Open();
                    CreatHRMSErrorLogFile("Connection stablished successfully.");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This returns an empty DataSet with no tables when the read fails on SQL Server, and for
        /// an engine other than SQL Server or Oracle. The send paths then leave the rows 'Pending';
        /// SendEmail, which indexes Tables[0] before its loop, throws to its caller.
        /// </summary>
        private DataSet GetData()
        {
            // The send paths use only the first row of this table, so when it has several rows,
            // the database's row order decides which settings apply.
            string sql = "select * from setup_emailconfig";
            string dbName = DBName();

            DataSet dataSet = new DataSet();

            if ((dbName.ToUpper() == "SQLSERVER"))
            {
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                SqlConnection dataConnection = new SqlConnection(GetHRMSConnection());
                SqlCommand dataCommand = new SqlCommand(sql, dataConnection);

                dataAdapter.SelectCommand = dataCommand;

                // Wrap the call to Fill, the populate the DataSet object - this could fail.
                try
                {
                    dataAdapter.Fill(dataSet);
                    // Return the DataSet object with one DataTable object.
                    return dataSet;
                }
                catch
                {
                }
            }
            else if ((dbName.ToUpper() == "ORACLE"))
            {
                // The Oracle branch has no catch. A failed open or read throws to the caller,
                // while the finally still disposes the command and the connection.
                OracleConnection myConnection = new OracleConnection();
                // Open a connection to the HRMS database
                myConnection.ConnectionString = GetHRMSConnection();
                OracleCommand dataCommand = new OracleCommand(sql, myConnection);
                try
                {
                    myConnection.Open();
                    OracleDataAdapter da = new OracleDataAdapter(dataCommand);
                    da.Fill(dataSet);
                    dataCommand.Connection.Close();
                    

                }
                finally
                {
                    if (dataCommand != null) dataCommand.Dispose();
                    myConnection.Dispose();
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Builds an HTML message with the file at pathOfAttachFile attached. The Attachment
        /// constructor opens the file, so a missing path throws here, and the file stays open until
        /// the attachment or message is disposed.
        /// </summary>
        private MailMessage AttacheFileToEMail(string fromMail, string toMail, string subject, string body, string pathOfAttachFile)
        {
            //Create the mainmessage object
            MailMessage message = new MailMessage(fromMail, toMail, subject, body);
            Attachment attachFile = new Attachment(pathOfAttachFile);
            message.Attachments.Add(attachFile);
            message.IsBodyHtml = true;
            return message;
        }

        private MailMessage AttacheFileToEMail(string fromMail, string toMail, string subject, string body, string pathOfAttachFile, string ccTo, string bccTo)
        {
            //Create the mainmessage object
            MailMessage message = new MailMessage(fromMail, toMail, subject, body);
            Attachment attachFile = new Attachment(pathOfAttachFile);
            message.Attachments.Add(attachFile);
            message.IsBodyHtml = true;
            // Bcc and CC each take a comma-separated address list. A null or empty string makes
            // Add throw, so both must be supplied on this overload.
            message.Bcc.Add(bccTo);
            message.CC.Add(ccTo);
            return message;
        }

        /// <summary>
        /// Adds one more attachment to an existing message and returns the same instance, so calls
        /// can be chained to attach several files.
        /// </summary>
        private MailMessage AttacheFileToEMail(MailMessage message, string pathOfAttachFile)
        {
            Attachment attachFile = new Attachment(pathOfAttachFile);
            message.Attachments.Add(attachFile);

            return message;
        }

        /// <summary>
        /// Domain is left at its default unless a non-empty domain name is given. The user name and
        /// password are copied as passed.
        /// </summary>
        private NetworkCredential ConfigureNetworkCredntials(string domainName, string userName, string password)
        {
            NetworkCredential nwkCredential = new NetworkCredential();

            if (!String.IsNullOrEmpty(domainName))
                nwkCredential.Domain = domainName;

            nwkCredential.UserName = userName;

            nwkCredential.Password = password;

            return nwkCredential;
        }

        /// <summary>
        /// The send is asynchronous. The status is written later in SendCompletedCallback, so this
        /// method returning does not mean the mail was sent. The row stays 'Pending' until the
        /// callback has written its status, and until then its MQ_ID is in sending, so a poll does not
        /// send it again.
        /// The client and the message are disposed once the send has completed.
        /// </summary>
        private void ConfigureSMTP(string hostName, int portNumber, NetworkCredential nwkCredential, MailMessage message, bool isSSL, string sysId)
        {
            // A new client for each message lets several sends run at the same time; a single
            // SmtpClient allows only one SendAsync in progress.
            SmtpClient smtpClient = new SmtpClient();
            smtpClient.Host = hostName;

            smtpClient.Port = portNumber;

            smtpClient.Credentials = nwkCredential;

            if (isSSL)
            {
                smtpClient.EnableSsl = true;
            }
            else
            {
                smtpClient.EnableSsl = false;
            }

            // SendCompleted handlers run in the order they were added. So the status update and
            // the removal from sending run before the message and the client are disposed by the
            // handler below.
            smtpClient.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
            smtpClient.SendCompleted += delegate { message.Dispose(); smtpClient.Dispose(); };

            // The user state joins the recipient's local part and the MQ_ID with '|'. For example,
            // "info|42" is built when the local part is info and the MQ_ID is 42;
            // SendCompletedCallback splits it back apart.
            string userState = string.Format("{0}|{1}", message.To[0].User, sysId);

            // The MQ_ID is added before SendAsync, so a completion that runs on another thread as
            // soon as the send starts finds it there to remove.
            lock (sending) sending.Add(sysId);
            // Returns once the send is queued. SMTP failures arrive later in e.Error, while
            // argument or state errors throw here into SendAsyncEmail's per-row catch.
            smtpClient.SendAsync(message, userState);
        }

        /// <summary>
        /// Runs on a thread other than the poll's when an asynchronous send ends. A completion
        /// without an error writes 'Sent'. An error is logged to the file when FileCreateTag is "1"
        /// and leaves the row 'Pending', so the first poll after its removal from sending tries it
        /// again.
        /// </summary>
        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            string userState = (string)e.UserState;
            int splitIndex = userState.IndexOf("|");

            string recipientId = userState.Substring(0, splitIndex);

            // mqId is the text after the separator; for example, "info|42" gives recipientId
            // "info" and mqId "42".
            string mqId = userState.Substring(splitIndex + 1, userState.Length - (splitIndex + 1));

            if (e.Cancelled)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["FileCreateTag"] == "1")
                    CreatLogFile(string.Format("MQ_ID = " + mqId + " --- Sending mail to {0} has been cancelled at {1}", recipientId, DateTime.Now.ToString("dd/MMM/yyyy hh:mm:ss")));
            }
            if (e.Error != null)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["FileCreateTag"] == "1")
                    CreatLogFile(string.Format("MQ_ID = " + mqId + " --- Mail has not been sent to {0} at {1} and Error {2}", recipientId, DateTime.Now.ToString("dd/MMM/yyyy hh:mm:ss"), e.Error.ToString()));
            }
            else
            {
                // The MQ_ID for the update is taken from the second field of the split, with its
                // quotes doubled for the SQL literal.
                string[] SplitArray = userState.Split('|');
                int j = ExecuteQuery(string.Format("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='Sent' WHERE MQ_ID='{0}'", SplitArray[1].Replace("'", "''")));
            }
            // Removing the MQ_ID last lets the next poll consider the row again. By then, a
            // successful send has already moved the row out of 'Pending'.
            lock (sending) sending.Remove(mqId);
        }


        /// <summary>
        /// Called by every timer tick. It queues one asynchronous send per valid pending row and
        /// returns without waiting for any of them.
        /// </summary>
        public void SendAsyncEmail()
        {

            // If the pending query or the configuration read failed, the loop below is skipped and
            // the rows stay 'Pending'. An empty configuration table throws inside the per-row try
            // block and is written into each row's status.
            // The sends still running when the poll starts: their rows read 'Pending' until their
            // callbacks have run, and are not sent again.
            System.Collections.Generic.List<string> stillSending;
            // The snapshot is taken before the pending rows are read. A send that completes in
            // between has already written 'Sent' and is not read back; one that completes after
            // the read is still in the snapshot and is skipped. Taking the snapshot after the read
            // would let a send finishing between the two be read as 'Pending' and sent twice.
            lock (sending) stillSending = new System.Collections.Generic.List<string>(sending);
            DataSet emailTable = GetTOPNRecords(); /// Gets top 10 pending records.
            DataSet hrmsEmailData = GetData(); /// Gets Email Settings Data

            if (_eventLogTag == "1")
            {
                if (emailTable != null)
                {
                    if (emailTable.Tables.Count > 0)
                    {
                        if (emailTable.Tables[0].Rows.Count > 0)
                            MakeEntryInEventLog(emailTable.Tables[0].Rows.Count, "SendAsyncMail", string.Empty);
                    }
                }
            }

            // hrmsEmailData needs no null test, because GetData returns a DataSet or throws; only
            // its table count is checked.
            if (emailTable != null && hrmsEmailData.Tables.Count > 0)
            {
                foreach (DataRow datarow in emailTable.Tables[0].Rows)
                {
                    if (stillSending.Contains(datarow["MQ_ID"].ToString())) continue;
                    #region

                    try
                    {
                        #region Fetching data from DB

                        string msg = datarow["MQ_Body"].ToString();
                        string fromEmailAddress = hrmsEmailData.Tables[0].Rows[0]["EMAIL"].ToString();
                        string replyToEmailAddress = hrmsEmailData.Tables[0].Rows[0]["REPLY_TO"].ToString();
                        string userPassword = hrmsEmailData.Tables[0].Rows[0]["EMAIL_PASSWORD"].ToString();
                        string userDisplayName = hrmsEmailData.Tables[0].Rows[0]["DISPLAY_NAME"].ToString();
                        string toEmail = datarow["MQ_Recipient"].ToString();
                        string subject = datarow["MQ_Subject"].ToString();
                        string serverName = hrmsEmailData.Tables[0].Rows[0]["SMTP_SERVER"].ToString();
                        string port = hrmsEmailData.Tables[0].Rows[0]["PORT"].ToString();
                        string isSSL = hrmsEmailData.Tables[0].Rows[0]["ENABLE_SSL"].ToString();
                        string domainName = hrmsEmailData.Tables[0].Rows[0]["DOMAIN_NAME"].ToString();
                        // The settings are read again for every queue row, each time from the
                        // first settings row. DOMAIN_NAME and USER_NAME feed the credentials on
                        // this path.
                        string userName = hrmsEmailData.Tables[0].Rows[0]["USER_NAME"].ToString();

                        #endregion Fetching data from DB

                        if (IsEmail(datarow["MQ_Recipient"].ToString()))
                        {
                            MailMessage objMessage = new MailMessage();
                            objMessage.To.Add(toEmail);
                            objMessage.From = new MailAddress(fromEmailAddress, userDisplayName);
                            objMessage.Subject = subject;
                            objMessage.Body = msg;
                            objMessage.IsBodyHtml = true;

                            if (_eventLogTag == "1") 
                                MakeEntryInEventLog(default(int?), "Make Smtp object", string.Format("Check Smtp Method created = {0}", serverName));

                            // int.Parse throws on a non-numeric PORT before ConfigureSMTP runs.
                            // The row is then not added to sending, and the catch records the
                            // error as its status. SSL is on only when ENABLE_SSL is exactly "1".
                            ConfigureSMTP(serverName, int.Parse(port), ConfigureNetworkCredntials(domainName, userName,
                                userPassword), objMessage, isSSL == "1", datarow["MQ_ID"].ToString());
                        }
                        else
                        {
                            // An address that fails IsEmail is marked here and is not handed to
                            // SMTP. Its status leaves 'Pending', so the row is not read again.
                            int u = ExecuteQuery(string.Format("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='Wrong Email Address'  WHERE MQ_ID='{0}'", datarow["MQ_ID"].ToString().Replace("'", "''")));
                        }
                    }

                    catch (Exception ex)
                    {
                        // The status records the exception message and, when there is one, the
                        // full inner exception text, with quotes doubled. A FormatException from
                        // MailAddress, for example from an invalid From address in the settings,
                        // ends here for every row.
                        int l = ExecuteQuery("UPDATE ADMIN_MAILQUEUE SET MQ_STATUS='" + ex.Message.Replace("'", "''") + " - " + (ex.InnerException != null ? ex.InnerException.ToString().Replace("'", "''") : string.Empty) + "' WHERE MQ_ID='" + datarow["MQ_ID"].ToString().Replace("'", "''") + "' ");
                    }

                    #endregion
                }
            }
        }

        #region "----Exception logic----
        /// <summary>
        /// if file size is grater than allowed size create new ,else  append bottom
        /// </summary>
        /// <param name="logText"></param>
        private void CreatLogFile(string logText)
        {
            try
            {
                string path = System.Configuration.ConfigurationManager.AppSettings["ErroLogFilePath"];
                // ErroLogFilePath is prefixed as it stands, so it needs a trailing separator:
                // "C:\Logs\" gives C:\Logs\EmailServiceErrorLog.txt, while "C:\Logs" gives
                // C:\LogsEmailServiceErrorLog.txt. A missing key leaves just the file name,
                // resolved against the current directory.
                string fileName = path + "EmailServiceErrorLog.txt";

                if (File.Exists(fileName))
                {
                    FileInfo f = new FileInfo(fileName);

                    // FileMaxSize is a byte count compared with FileInfo.Length. A missing or
                    // non-numeric value makes long.Parse throw; the catch turns that into an event
                    // log entry, and the line is not written.
                    if (f.Length < long.Parse(System.Configuration.ConfigurationManager.AppSettings["FileMaxSize"]))
                    {
                        AppendLogFile(fileName, logText);
                    }
                    else
                    {
                        // At or above the limit the file is replaced, not rotated: File.CreateText
                        // truncates it, so it then holds only this one line.
                        CreateNewLogFile(fileName, logText);

                    }
                }
                else
                {
                    CreateNewLogFile(fileName, logText);
                }
            }
            catch (Exception ex)
            {
                // Written whatever EventLogTag holds, since MakeEntryInEventLog does not check the
                // tag.
                MakeEntryInEventLog(default(int?), "CreatLogFile", string.Format("Error at creating File : {0}", ex.Message));
            }
        }

        /// <summary>
        /// File.CreateText creates the file, or truncates an existing one, before the line is
        /// written.
        /// </summary>
        private void CreateNewLogFile(string filePath, string stringToWrite)
        {
            using (StreamWriter sw = File.CreateText(filePath))
            {
                sw.WriteLine(stringToWrite);
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// File.AppendText creates the file when it is missing and otherwise writes after the
        /// existing content.
        /// </summary>
        private void AppendLogFile(string filePath, string stringToWrite)
        {
            using (StreamWriter sw = File.AppendText(filePath))
            {
                sw.WriteLine(stringToWrite);
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Writes one information entry through EventLogHelper, using fixed application, page and
        /// namespace labels. A non-null recordsCount selects the row-count wording and ignores
        /// message; for example, 7 gives "Select Top 10 rows --&gt; received : 7". A null count
        /// writes message as given.
        /// </summary>
        private void MakeEntryInEventLog(int? recordsCount , string methodName, string message)
        {
            EventLogHelper _eventLog;
            _eventLog = new EventLogHelper();
            _eventLog.ApplicationName = "TORSADEX Email Service";
            _eventLog.PageName = "EmailService.cs";
            _eventLog.NameSpace = "TORSADEX.EventLogHelper.Program";
            _eventLog.MethodName = methodName;
            string entryMessage = string.Empty;

            if (recordsCount != null)
            {
                if (recordsCount != null)
                    entryMessage = string.Format("Select Top 10 rows --> received : {0}", recordsCount.Value);
                else entryMessage = "Select Top 10 rows --> Dataset is null in case of getting 10 records from table cause error.";
            }
            else entryMessage = message;
            
            _eventLog.Message = entryMessage;
            _eventLog.createEventLogForInformation();
            _eventLog.Dispose();
            _eventLog = null;
        }

        #endregion "----Exception logic----

        #region perfomance autient

        /// <summary>
        /// Scans the assessment schedule rows from GetPendingEmp for stages at or past their
        /// scheduled end. For each stage it picks, it queues an HTML reminder to the appraiser as a
        /// 'Pending' ADMIN_MAILQUEUE row, then flags the detail row so GetPendingEmp stops
        /// returning it. Stages exactly one day past their end get the one-day text; stages further
        /// past get the overdue text. From the second row on, each stage is judged against the rows
        /// just before and after it. Every failure ends in the single catch, which stops the scan
        /// for this tick.
        /// </summary>
        private void PerformanceEmailGeneration()
        {

            DataTable dataTable;
            string currentDate;
            
            int result;
            int k;
            string isEmailSent;
            
            string days;
            int _days;

            DateTime _yesterday;
            DateTime _todayNext;
            string daysBetweenNextSchStartDateAndcurrentDate;

            try
            {
                
                // Today's midnight is written as text in the current culture and parsed back
                // below, so _today is today at 00:00 local time.
                currentDate = DateTime.Today.ToString();

                // GetPendingEmp returns null when nothing is pending or its read fails. The next
                // line then throws NullReferenceException, and the pass ends in the catch, which
                // logs it when FileCreateTag is "1".
                DataSet dataSet = GetPendingEmp();

                isEmailSent = string.Empty;

                // Counts the rows whose AsmSch_Id is not null. The neighbour checks below use this
                // count as the upper bound on the row index.
                int dataSetLength = dataSet.Tables[0].Select(@"AsmSch_Id is not null").Length;

                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    dataTable = dataSet.Tables[0];

                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        string _SchEndDate = dataRow["AsmSchDt_DateScheduledEnd"].ToString();
                        // The end date is parsed with the current culture from the text the query
                        // returns, which is To_Char output on Oracle and a DateTime on SQL Server.
                        // Text the culture cannot read throws and ends the whole pass.
                        DateTime _schEnd = DateTime.Parse(_SchEndDate);
                        DateTime _today = DateTime.Parse(currentDate);
                        // days is the difference written as text, so it equals "1" only for
                        // exactly one whole day. For example, today 00:00 minus an end of the
                        // previous day at 00:00 gives "1", while an end at 12:00 that day gives
                        // "0.5".
                        days = (_today - _schEnd).TotalDays.ToString();
                        // Convert.ToInt32 rounds the days to the nearest integer, so _days > 1
                        // means about two days or more past the scheduled end.
                        _days = Convert.ToInt32((_today - _schEnd).TotalDays);

                        // The first row has no previous row, so it is judged on its own fields;
                        // later rows are compared with their neighbours.
                        if (dataTable.Rows.IndexOf(dataRow) == 0)
                        {
                            // One-day case for the first row: exactly one day past the end,
                            // Email_intimation_Auto empty (a DBNull reads as ""), and the stage
                            // status not Final.
                            if (days == "1" && (dataRow["Email_intimation_Auto"].ToString() == null || dataRow["Email_intimation_Auto"].ToString() == "") && dataRow["Asmstg_status"].ToString() != "Final")
                            {
                                result = 0;
                                k = InsertPendingEmpQuery(dataRow["Asesee_Name"].ToString(), dataRow["Appraiser_Name"].ToString(), dataRow["PLN_TITLE"].ToString(), dataRow["AsmSchDt_DateScheduled"].ToString(), dataRow["AsmSchDt_DateScheduledEnd"].ToString(), dataRow["Appraiser_Email"].ToString());
                                // k is 2 only when the insert threw. A failed insert leaves the
                                // row unflagged, so GetPendingEmp returns it again and the next
                                // pass retries it.
                                if (k != 2) result = UPDATEFLAG(dataRow["AsmSch_CandidateId"].ToString(), dataRow["AsmSch_Id"].ToString(), dataRow["PLNSTG_ID"].ToString());

                            }
                            else if (_days > 1 && dataRow["ASMSTG_DATECOMPELETE"].ToString() == "" && (dataRow["Email_intimation_Auto"].ToString() == null || dataRow["Email_intimation_Auto"].ToString() == "") && dataRow["Asmstg_status"].ToString() != "Final")
                            {

                                result = 0;
                                // Overdue case for the first row: more than one day past the end
                                // by the rounded count, with no completion date, not flagged and
                                // not Final.
                                k = InsertPendingEmpQueryGeneral(dataRow["Asesee_Name"].ToString(), dataRow["Appraiser_Name"].ToString(), dataRow["PLN_TITLE"].ToString(), dataRow["AsmSchDt_DateScheduled"].ToString(), dataRow["AsmSchDt_DateScheduledEnd"].ToString(), dataRow["Appraiser_Email"].ToString());
                                if (k != 2) result = UPDATEFLAG(dataRow["AsmSch_CandidateId"].ToString(), dataRow["AsmSch_Id"].ToString(), dataRow["PLNSTG_ID"].ToString());
                            }
                        }
                        else
                        {
                            // From the second row on, this test looks only at the day count and
                            // the flag; the stage status is checked by the neighbour rules inside.
                            if (days == "1" && (dataRow["Email_intimation_Auto"].ToString() == null || dataRow["Email_intimation_Auto"].ToString() == ""))
                            {
                                result = 0;

                                // The index is looked up in the same table, so currentRow is the
                                // same row as dataRow.
                                int dataRowIndex = dataRow.Table.Rows.IndexOf(dataRow);
                                DataTable data = dataSet.Tables[0];
                                DataRow currentRow = data.Rows[dataRowIndex];

                                // Only rows before index dataSetLength - 1 are handled. For
                                // example, with five rows that all have AsmSch_Id, indexes 1 to 3
                                // qualify, and index 4, the last, gets no reminder from this
                                // branch. Because this is the else of the first-row test, the
                                // index is at least 1 and a previous row exists.
                                if (dataRowIndex < (dataSetLength - 1))
                                {
                                    if (null != dataSet.Tables[0].Rows[dataRowIndex + 1].ToString())
                                    {

                                        DataRow nextDataRow = data.Rows[dataRowIndex + 1];
                                        DataRow previousDataRow = data.Rows[dataRowIndex - 1];
                                        // First rule: when the next row is another stage of the
                                        // same candidate, schedule and plan, and this stage is
                                        // Final with a completion date, the reminder goes to the
                                        // next row's appraiser instead of this one.
                                        if (nextDataRow["AsmSch_CandidateId"].ToString() == currentRow["AsmSch_CandidateId"].ToString() && nextDataRow["AsmSch_ID"].ToString() == currentRow["AsmSch_ID"].ToString() && nextDataRow["PLN_TITLE"].ToString() == currentRow["PLN_TITLE"].ToString() && currentRow["Asmstg_status"].ToString() == "Final" && currentRow["Asmstg_DATECOMPELETE"].ToString() != "")
                                        {
                                            DateTime currentDateCurrentRow = DateTime.Today;
                                            currentDateCurrentRow = currentDateCurrentRow.AddDays(-1);
                                            string _currentDateCurrentRow = currentDateCurrentRow.ToString();

                                            _yesterday = DateTime.Parse(_currentDateCurrentRow);
                                            _todayNext = DateTime.Parse(currentDate);
                                            // Yesterday is derived from today, so this difference
                                            // is one whole day, and the test below rests on the
                                            // next row's flag.
                                            daysBetweenNextSchStartDateAndcurrentDate = (_todayNext - _yesterday).TotalDays.ToString();

                                            if (daysBetweenNextSchStartDateAndcurrentDate == "1" && (nextDataRow["Email_intimation_Auto"].ToString() == null || nextDataRow["Email_intimation_Auto"].ToString() == ""))
                                            {
                                                // Queues the one-day reminder with the next row's
                                                // names, dates and appraiser e-mail, then flags the
                                                // next row's schedule and stage.
                                                k = InsertPendingEmpQuery(nextDataRow["Asesee_Name"].ToString(), nextDataRow["Appraiser_Name"].ToString(), nextDataRow["PLN_TITLE"].ToString(), nextDataRow["AsmSchDt_DateScheduled"].ToString(), nextDataRow["AsmSchDt_DateScheduledEnd"].ToString(), nextDataRow["Appraiser_Email"].ToString());
                                                if (k != 2) result = UPDATEFLAG(nextDataRow["AsmSch_CandidateId"].ToString(), nextDataRow["AsmSch_Id"].ToString(), nextDataRow["PLNSTG_ID"].ToString());
                                            }
                                        }
                                        else if (currentRow["AsmSch_Id"].ToString() == previousDataRow["AsmSch_Id"].ToString() && currentRow["AsmSch_CandidateId"].ToString() == previousDataRow["AsmSch_CandidateId"].ToString() && currentRow["PLN_TITLE"].ToString() == previousDataRow["PLN_TITLE"].ToString())
                                        {
                                            // Second rule: when the previous row is an earlier
                                            // stage of the same candidate, schedule and plan, this
                                            // stage gets a reminder only if that earlier stage is
                                            // Final. Otherwise nothing is queued for it in this
                                            // pass.
                                            if (previousDataRow["Asmstg_status"].ToString() != "Final")
                                            {
                                            }
                                            else if (previousDataRow["Asmstg_status"].ToString() == "Final")
                                            {
                                                k = InsertPendingEmpQuery(dataRow["Asesee_Name"].ToString(), dataRow["Appraiser_Name"].ToString(), dataRow["PLN_TITLE"].ToString(), dataRow["AsmSchDt_DateScheduled"].ToString(), dataRow["AsmSchDt_DateScheduledEnd"].ToString(), dataRow["Appraiser_Email"].ToString());
                                                if (k != 2) result = UPDATEFLAG(dataRow["AsmSch_CandidateId"].ToString(), dataRow["AsmSch_Id"].ToString(), dataRow["PLNSTG_ID"].ToString());
                                            }
                                        }
                                        else if ((currentRow["Email_intimation_Auto"].ToString() == "") && currentRow["Asmstg_status"].ToString() != "Final")
                                        {
                                            // Third rule: a stage with no matching neighbour gets
                                            // its own reminder if it is not flagged and its status
                                            // is not Final.
                                            k = InsertPendingEmpQuery(dataRow["Asesee_Name"].ToString(), dataRow["Appraiser_Name"].ToString(), dataRow["PLN_TITLE"].ToString(), dataRow["AsmSchDt_DateScheduled"].ToString(), dataRow["AsmSchDt_DateScheduledEnd"].ToString(), dataRow["Appraiser_Email"].ToString());
                                            if (k != 2) result = UPDATEFLAG(dataRow["AsmSch_CandidateId"].ToString(), dataRow["AsmSch_Id"].ToString(), dataRow["PLNSTG_ID"].ToString());
                                        }
                                    }
                                }
                                
                            }
                            else if (_days > 1 && (dataRow["Email_intimation_Auto"].ToString() == null || dataRow["Email_intimation_Auto"].ToString() == ""))
                            {
                                result = 0;

                                int dataRowIndex = dataRow.Table.Rows.IndexOf(dataRow);
                                DataTable data = dataSet.Tables[0];
                                DataRow currentRow = data.Rows[dataRowIndex];

                                // The overdue branch applies the same neighbour rules as the
                                // one-day branch above, with the overdue wording.
                                if (dataRowIndex < (dataSetLength - 1))
                                {
                                    if (null != dataSet.Tables[0].Rows[dataRowIndex + 1].ToString())
                                    {
                                        DataRow nextDataRow = data.Rows[dataRowIndex + 1];
                                        DataRow previousDataRow = data.Rows[dataRowIndex - 1];

                                        if (nextDataRow["AsmSch_CandidateId"].ToString() == currentRow["AsmSch_CandidateId"].ToString() && nextDataRow["AsmSch_ID"].ToString() == currentRow["AsmSch_ID"].ToString() && nextDataRow["PLN_TITLE"].ToString() == currentRow["PLN_TITLE"].ToString() && currentRow["Asmstg_status"].ToString() == "Final" && currentRow["Asmstg_DATECOMPELETE"].ToString() != "")
                                        {
                                            if ((nextDataRow["Email_intimation_Auto"].ToString() == null || nextDataRow["Email_intimation_Auto"].ToString() == "") && (currentRow["Asmstg_status"].ToString() == "Final") && currentRow["Asmstg_DATECOMPELETE"].ToString() != "")
                                            {
                                                k = InsertPendingEmpQueryGeneral(nextDataRow["Asesee_Name"].ToString(), nextDataRow["Appraiser_Name"].ToString(), nextDataRow["PLN_TITLE"].ToString(), nextDataRow["AsmSchDt_DateScheduled"].ToString(), nextDataRow["AsmSchDt_DateScheduledEnd"].ToString(), nextDataRow["Appraiser_Email"].ToString());
                                                if (k != 2) result = UPDATEFLAG(nextDataRow["AsmSch_CandidateId"].ToString(), nextDataRow["AsmSch_Id"].ToString(), nextDataRow["PLNSTG_ID"].ToString());
                                            }
                                        }
                                        else if (currentRow["AsmSch_Id"].ToString() == previousDataRow["AsmSch_Id"].ToString() 
                                            && currentRow["AsmSch_CandidateId"].ToString() == previousDataRow["AsmSch_CandidateId"].ToString() 
                                            && currentRow["PLN_TITLE"].ToString() == previousDataRow["PLN_TITLE"].ToString())
                                        {
                                            if (previousDataRow["Asmstg_status"].ToString() != "Final")
                                            {
                                            }
                                            else if (previousDataRow["Asmstg_status"].ToString() == "Final")
                                            {
                                                k = InsertPendingEmpQueryGeneral(dataRow["Asesee_Name"].ToString(), dataRow["Appraiser_Name"].ToString(), dataRow["PLN_TITLE"].ToString(), dataRow["AsmSchDt_DateScheduled"].ToString(), dataRow["AsmSchDt_DateScheduledEnd"].ToString(), dataRow["Appraiser_Email"].ToString());
                                                if (k != 2) result = UPDATEFLAG(dataRow["AsmSch_CandidateId"].ToString(), dataRow["AsmSch_Id"].ToString(), dataRow["PLNSTG_ID"].ToString());
                                            }
                                        }
                                        else if ((currentRow["Email_intimation_Auto"].ToString() == "") 
                                            && currentRow["Asmstg_status"].ToString() != "Final")
                                        {
                                            k = InsertPendingEmpQueryGeneral(dataRow["Asesee_Name"].ToString(), dataRow["Appraiser_Name"].ToString(), dataRow["PLN_TITLE"].ToString(), dataRow["AsmSchDt_DateScheduled"].ToString(), dataRow["AsmSchDt_DateScheduledEnd"].ToString(), dataRow["Appraiser_Email"].ToString());
                                            if (k != 2) result = UPDATEFLAG(dataRow["AsmSch_CandidateId"].ToString(), dataRow["AsmSch_Id"].ToString(), dataRow["PLNSTG_ID"].ToString());
                                        }
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Rows after the one that threw are not processed this
                // tick; the next tick scans them again, since their flags were not set.
                if (System.Configuration.ConfigurationManager.AppSettings["FileCreateTag"] == "1")
                    CreatLogFile(ex.Message);
                // The timer is re-enabled here, unless the service was stopped or paused meanwhile.
                if (polling)
                {
                    timer.AutoReset = true;
                    timer.Enabled = true;
                    timer.Start();
                }
            }


        }

        /// <summary>
        /// Builds one query that returns a row per scheduled assessment stage, with assessee and
        /// appraiser names and e-mails, plan and stage titles, scheduled dates, and the assessment
        /// stage's status and dates. It returns the DataSet only when it holds at least one row,
        /// and null otherwise, including after any exception.
        /// </summary>
        public DataSet GetPendingEmp()
        {
            try
            {
                string sql = string.Empty;

                #region SQL Server



                sql += "   Select PRFM_ASMNTSCHEDULE.AsmSch_Id,  ";
                sql += "          PRFM_ASMNTSCHEDULE.AsmSch_CandidateId,  ";
                sql += "          JPFL_JD.JD_TITLE as Asesee_JobPosition,  ";
                sql += "          PRFM_ASMNTSCHEDULE.Module_Id,  ";
                sql += "          PRFM_ASMNTSCHEDULE.Pln_Id,  ";
                sql += "          PRFM_ASMNTSCHEDULE.Period_Id,  ";
                sql += "          PRFM_ASMNTSCHEDULE.HrgReq_Id,  ";
                sql += "          PRFM_ASMNTSCHEDULE.Email_intimation,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.AsmSchDt_Id,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.PlnStg_Id,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.Email_intimation_Auto,";

                // The SQL dialect follows the HRMSDatabaseName setting, while the connection
                // follows DBName, so the setting has to name the same engine as the configured
                // connection string. A missing key throws here, and the catch returns null.
                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    // To_Char turns the Oracle date into day, abbreviated month and four-digit
                    // year text, which PerformanceEmailGeneration parses back with the current
                    // culture.
                    sql += "      To_Char( PRFM_ASMNTSCHDETAIL.AsmSchDt_DateScheduled, 'dd/Mon/yyyy' ) As AsmSchDt_DateScheduled,   ";
                }
                else if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "SQLSERVER")
                {
                    // Style 103 is the day/month/year style. Converting to DateTime keeps a date
                    // value, which the adapter returns as a DateTime.
                    sql += "      Convert( DateTime, PRFM_ASMNTSCHDETAIL.AsmSchDt_DateScheduled, 103 ) As AsmSchDt_DateScheduled,  ";
                }


                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    sql += "      To_Char( PRFM_ASMNTSCHDETAIL.AsmSchDt_DateScheduledEnd, 'dd/Mon/yyyy' ) As AsmSchDt_DateScheduledEnd,   ";
                }
                else if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "SQLSERVER")
                {
                    sql += "      Convert( DateTime, PRFM_ASMNTSCHDETAIL.AsmSchDt_DateScheduledEnd, 103 ) As AsmSchDt_DateScheduledEnd,  ";
                }
                sql += "          PRFM_ASMNTSCHDETAIL.AsmSchDt_DateActual,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.AsmSchDt_DateUserSch,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.AsmSchDt_DateSystemSch,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.AsmSchDt_Status,  ";
                sql += "          PRFM_ASMNTSCHDETAIL.AsmSchDt_SendEmail, ";
                sql += "          PRFM_ASMNTSCHASESOR.SchAsr_Id, ";
                sql += "          PRFM_ASMNTSCHASESOR.SchAsr_AssessorId, ";
                sql += "          PRFM_ASMNTPLAN.PLN_TITLE, ";
                sql += "          PRFM_ASMNTPLANStage.PLNSTG_TITLE, ";
                sql += "          PRFM_ASMNTPLANStage.PLNSTG_ISINTERVIEW, ";
                sql += "          Asesee.EMP_CODE As Asesee_Code,   ";
                sql += "          Asesee.EMP_CODE As Asesee_Code,   ";
                sql += "          Asesee.EMP_CODE As Asesee_Code,   ";
                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    // On Oracle an empty string is NULL, so Nvl with '' changes nothing; || treats
                    // NULL as empty, so a missing name part leaves only the other part and the
                    // space.
                    sql += "      Nvl( Asesee.EMP_FIRSTNAME, '' )  || ' ' || Nvl( Asesee.EMP_LASTNAME, '' ) As Asesee_Name,   ";
                }
                else if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "SQLSERVER")
                {
                    // IsNull replaces a missing part with '', because + with NULL yields NULL
                    // under SQL Server's default setting. A missing last name gives the first name
                    // followed by a space.
                    sql += "      IsNull( Asesee.EMP_FIRSTNAME, '' ) + ' ' + IsNULL( Asesee.EMP_LASTNAME, '' ) As Asesee_Name,   ";
                }
                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    sql += "      Nvl( Appraiser.EMP_FIRSTNAME, '' ) || ' ' || Nvl( Appraiser.EMP_LASTNAME, '' ) As Appraiser_Name,   ";
                }
                else if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "SQLSERVER")
                {
                    sql += "      IsNull( Appraiser.EMP_FIRSTNAME, '' ) + ' ' + IsNull( Appraiser.EMP_LASTNAME, '' ) As Appraiser_Name,   ";
                }
                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    sql += "      ( Nvl( Appraiser.EMP_FIRSTNAME, '' ) || ' ' || Nvl( Appraiser.EMP_LASTNAME, '' ) || ' [' || Appraiser.EMP_CODE || ']'  ) as Appraiser_Code, ";
                }
                else if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "SQLSERVER")
                {
                    // Appraiser_Code is the full name followed by the employee code in square
                    // brackets. A NULL EMP_CODE makes the whole value NULL on SQL Server, since it
                    // is not wrapped in IsNull.
                    sql += "      ( IsNULL( Appraiser.EMP_FIRSTNAME, '' )  + ' ' + IsNULL( Appraiser.EMP_LASTNAME, '' ) + ' [' + Appraiser.EMP_CODE + ']'  ) As Appraiser_Code, ";
                }
                sql += "          Appraiser.EMP_EMAIL As Appraiser_Email, ";
                sql += "          Asesee.EMP_EMAIL As Asesee_Email, ";
                sql += "          PRFM_ASMNTSCHEDULE.CPY_ID, ";
                sql += "          PRFM_ASMNTSCHEDULE.DPT_ID ";
                sql += " ,Assessment.ASMSTG_STATUS";
                sql += " ,Assessment.ASMSTG_DATECOMPELETE";
                sql += " ,Assessment.ASMSTG_DATEINITIATE";

                sql += "     From PRFM_ASMNTPLAN ";

                // Oracle form of the joins. Table aliases take no AS keyword, because Oracle does
                // not accept AS for a table alias; otherwise this matches the SQL Server form
                // below.
                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    sql += " INNER JOIN PRFM_ASMNTSCHEDULE ON PRFM_ASMNTPLAN.PLN_ID = PRFM_ASMNTSCHEDULE.PLN_ID ";
                    sql += "INNER JOIN PRFM_ASMNTPLANSTAGE ON PRFM_ASMNTPLAN.PLN_ID = PRFM_ASMNTPLANSTAGE.PLN_ID ";
                    sql += "INNER JOIN SETUP_EMPLOYEE  Asesee ON PRFM_ASMNTSCHEDULE.ASMSCH_CANDIDATEID = Asesee.EMP_ID ";
                    sql += "INNER JOIN SETUP_EMPLOYEEPLACEMENT ";
                    // The nested syntax joins JPFL_JD to the placement row first and then ties the
                    // placement to the assessee through the trailing ON. The lines after it nest
                    // the assessor and appraiser under the schedule detail in the same way.
                    sql += "LEFT OUTER JOIN JPFL_JD ON JPFL_JD.JD_ID = SETUP_EMPLOYEEPLACEMENT.JD_ID ON Asesee.EMP_ID = SETUP_EMPLOYEEPLACEMENT.EMP_ID INNER JOIN PRFM_ASMNTSCHDETAIL ";
                    sql += "LEFT OUTER JOIN PRFM_ASMNTSCHASESOR ON PRFM_ASMNTSCHASESOR.ASMSCHDT_ID = PRFM_ASMNTSCHDETAIL.ASMSCHDT_ID ";
                    sql += "LEFT OUTER JOIN SETUP_EMPLOYEE  Appraiser ON Appraiser.EMP_ID = PRFM_ASMNTSCHASESOR.SCHASR_ASSESSORID ON PRFM_ASMNTPLANSTAGE.PLNSTG_ID = PRFM_ASMNTSCHDETAIL.PLNSTG_ID ";
                    sql += "AND PRFM_ASMNTSCHEDULE.ASMSCH_ID = PRFM_ASMNTSCHDETAIL.ASMSCH_ID LEFT OUTER JOIN (";
                    // The derived Assessment table groups on every column it selects, which acts
                    // like DISTINCT and collapses identical stage records into one.
                    sql += "SELECT PRFM_ASMNT.EMP_ID";
                    sql += ",PRFM_ASMNT.PLN_ID";
                    sql += ",PRFM_ASMNT.ASM_YEAR";
                    sql += ",PRFM_ASMNTSTAGE.PLNSTG_ID";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_STATUS ";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATECOMPELETE";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATEINITIATE ";

                    sql += " FROM PRFM_ASMNT ";
                    sql += "INNER JOIN PRFM_ASMNTSTAGE ON PRFM_ASMNT.ASM_ID = PRFM_ASMNTSTAGE.ASM_ID ";
                    sql += "GROUP BY PRFM_ASMNT.EMP_ID";
                    sql += ",PRFM_ASMNT.PLN_ID";
                    sql += ",PRFM_ASMNT.ASM_YEAR";
                    sql += ",PRFM_ASMNTSTAGE.PLNSTG_ID";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_STATUS";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATECOMPELETE";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATEINITIATE";
                    // Assessment is joined on employee, plan, year and stage. A stage with no
                    // assessment record still appears, with empty status and dates, and
                    // PerformanceEmailGeneration treats that as not Final.
                    sql += ")  Assessment ON PRFM_ASMNTSCHEDULE.ASMSCH_CANDIDATEID = Assessment.EMP_ID ";
                    sql += " AND PRFM_ASMNTSCHEDULE.PLN_ID = Assessment.PLN_ID ";
                    sql += "AND PRFM_ASMNTSCHEDULE.ASMSCH_YEAR = Assessment.ASM_YEAR ";
                    // Only schedules with module '4' and company '1' are read, and only the
                    // assessee's placement row with the highest PL_PERIOD.
                    sql += "AND PRFM_ASMNTSCHDETAIL.PLNSTG_ID = Assessment.PLNSTG_ID WHERE (PRFM_ASMNTSCHEDULE.MODULE_ID = '4')";
                    sql += "AND (PRFM_ASMNTSCHEDULE.CPY_ID = '1') ";
                    sql += "AND (SETUP_EMPLOYEEPLACEMENT.PL_PERIOD = (SELECT MAX(PL_PERIOD)  Expr1 FROM SETUP_EMPLOYEEPLACEMENT  P ";
                    sql += "WHERE (EMP_ID = SETUP_EMPLOYEEPLACEMENT.EMP_ID)\t))";
                }
                else
                {
                    sql += " INNER JOIN PRFM_ASMNTSCHEDULE ON PRFM_ASMNTPLAN.PLN_ID = PRFM_ASMNTSCHEDULE.PLN_ID ";
                    sql += "INNER JOIN PRFM_ASMNTPLANSTAGE ON PRFM_ASMNTPLAN.PLN_ID = PRFM_ASMNTPLANSTAGE.PLN_ID ";
                    sql += "INNER JOIN SETUP_EMPLOYEE AS Asesee ON PRFM_ASMNTSCHEDULE.ASMSCH_CANDIDATEID = Asesee.EMP_ID ";
                    sql += "INNER JOIN SETUP_EMPLOYEEPLACEMENT ";
                    sql += "LEFT OUTER JOIN JPFL_JD ON JPFL_JD.JD_ID = SETUP_EMPLOYEEPLACEMENT.JD_ID ON Asesee.EMP_ID = SETUP_EMPLOYEEPLACEMENT.EMP_ID INNER JOIN PRFM_ASMNTSCHDETAIL ";
                    sql += "LEFT OUTER JOIN PRFM_ASMNTSCHASESOR ON PRFM_ASMNTSCHASESOR.ASMSCHDT_ID = PRFM_ASMNTSCHDETAIL.ASMSCHDT_ID ";
                    sql += "LEFT OUTER JOIN SETUP_EMPLOYEE AS Appraiser ON Appraiser.EMP_ID = PRFM_ASMNTSCHASESOR.SCHASR_ASSESSORID ON PRFM_ASMNTPLANSTAGE.PLNSTG_ID = PRFM_ASMNTSCHDETAIL.PLNSTG_ID ";
                    sql += "AND PRFM_ASMNTSCHEDULE.ASMSCH_ID = PRFM_ASMNTSCHDETAIL.ASMSCH_ID LEFT OUTER JOIN (";
                    sql += "SELECT PRFM_ASMNT.EMP_ID";
                    sql += ",PRFM_ASMNT.PLN_ID";
                    sql += ",PRFM_ASMNT.ASM_YEAR";
                    sql += ",PRFM_ASMNTSTAGE.PLNSTG_ID";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_STATUS ";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATECOMPELETE";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATEINITIATE ";

                    sql += " FROM PRFM_ASMNT ";
                    sql += "INNER JOIN PRFM_ASMNTSTAGE ON PRFM_ASMNT.ASM_ID = PRFM_ASMNTSTAGE.ASM_ID ";
                    sql += "GROUP BY PRFM_ASMNT.EMP_ID";
                    sql += ",PRFM_ASMNT.PLN_ID";
                    sql += ",PRFM_ASMNT.ASM_YEAR";
                    sql += ",PRFM_ASMNTSTAGE.PLNSTG_ID";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_STATUS";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATECOMPELETE";
                    sql += ",PRFM_ASMNTSTAGE.ASMSTG_DATEINITIATE";
                    sql += ") AS Assessment ON PRFM_ASMNTSCHEDULE.ASMSCH_CANDIDATEID = Assessment.EMP_ID ";
                    sql += " AND PRFM_ASMNTSCHEDULE.PLN_ID = Assessment.PLN_ID ";
                    sql += "AND PRFM_ASMNTSCHEDULE.ASMSCH_YEAR = Assessment.ASM_YEAR ";
                    sql += "AND PRFM_ASMNTSCHDETAIL.PLNSTG_ID = Assessment.PLNSTG_ID WHERE (PRFM_ASMNTSCHEDULE.MODULE_ID = '4')";
                    sql += "AND (PRFM_ASMNTSCHEDULE.CPY_ID = '1') ";
                    sql += "AND (SETUP_EMPLOYEEPLACEMENT.PL_PERIOD = (SELECT MAX(PL_PERIOD) AS Expr1 FROM SETUP_EMPLOYEEPLACEMENT AS P ";
                    sql += "WHERE (EMP_ID = SETUP_EMPLOYEEPLACEMENT.EMP_ID)\t))";
                    
                }

                #endregion
                // Excludes detail rows already flagged by UPDATEFLAG. NULL is tested separately
                // because a comparison with NULL is not true.
                if (ConfigurationManager.AppSettings["HRMSDatabaseName"].ToString().ToUpper() == "ORACLE")
                {
                    sql += "and (PRFM_ASMNTSCHDETAIL.Email_intimation_Auto is null or PRFM_ASMNTSCHDETAIL.Email_intimation_Auto <> '1') ";
                }
                else
                {
                    sql += "and (PRFM_ASMNTSCHDETAIL.Email_intimation_Auto is null or PRFM_ASMNTSCHDETAIL.Email_intimation_Auto != '1') ";
                }
                // GetHRMSDataSet returns null on a failed read. Tables[0] then throws, and the
                // catch returns null, the same result as an empty read.
                DataSet dataSet = GetHRMSDataSet(sql);

                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    return dataSet;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["FileCreateTag"] == "1")
                    CreatLogFile(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This queues the "one day left" reminder as a 'Pending' row, which a later poll sends.
        /// The names and dates are placed into the HTML without encoding. It returns the affected
        /// row count, or 2 if the insert throws; the callers then leave the detail row unflagged.
        /// </summary>
        public int InsertPendingEmpQuery(string _Assesse, string _Assesor, string _FormTitle, string _SchStartDate, string _SchEndDate, string _AssesorEmail)
        {
            string mailfrom = string.Empty;
            string emailstr = string.Empty;

            // mailFrom fills MQ_FROM. The send path takes the sender from setup_emailconfig, not
            // from this column.
            mailfrom = System.Configuration.ConfigurationManager.AppSettings["mailFrom"];

            // The body is an HTML page: a greeting to the appraiser, the one-day notice, a one-row
            // table of assessee, appraiser, form, start and end date and appraiser e-mail, and a
            // fixed sign-off.
            emailstr += "<html>";
            emailstr += "<head></head><form><body>";
            emailstr += " <table style=width: 100%>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Dear: <br> <b>" + _Assesor + ",<b></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Kindly Complete your Assesment / Actions. You have only One Day Left to Complete your Assigned Assesments</td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'><br></td></tr>";
            emailstr += " </table>";
            emailstr += " <table style='width: 100%; border: 0px solid black;'>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;width: 30%; border: 1px solid black;'><b>Assesee Name</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assesor Name</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assement Form</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assesment Start Date</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assesment End Date</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 30%; border: 1px solid black;'><b>Email Address</b></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _Assesse + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _Assesor + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _FormTitle + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'> " + _SchStartDate + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'> " + _SchEndDate + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _AssesorEmail + "</td></tr>";
            emailstr += " </table>";
            emailstr += " <table style=width: 100%>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Assesment Intimation System Generated Email </td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Best Regards,</td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>HR Department</td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " </table><table><tr>";
            emailstr += " <td style='color: black;font: 9.5pt Calibri;'>";
            emailstr += " <br>";
            emailstr += " <br> ";
            emailstr += " *****This is a computer generated email message kindly do not reply to the sender*****  ";
            emailstr += " </td></tr></table></form></body></html>";

            // Seventeen columns and seventeen values, in the same order; a change to either list
            // must keep the two aligned.
            string sql = "INSERT INTO ADMIN_MAILQUEUE(MQ_ID,MQ_QUEUEDDATE,MQ_STATUS,MQ_FROM,MQ_RECIPIENT,MQ_SUBJECT,MQ_TYPE,ENTEREDBY,ENTEREDON,MODIFIEDBY,MODIFIEDDATE,MQ_EXPIRY,NL_ID,NL_JOBEMP,RESUME_ID,CPY_ID,MQ_BODY) VALUES (";
            // A new GUID for every call becomes the MQ_ID, so every reminder is its own queue row,
            // and the status updates find it by that text.
            sql = sql + " '" + System.Guid.NewGuid() + "'," ;
            // Dates are written as dd/MMM/yyyy text, with the month abbreviation of the current
            // culture, and the database has to convert that text into its date columns.
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "'," ;
            // 'Pending' is the status GetTOPNRecords selects, so a later poll picks the row up.
            sql = sql + " 'Pending',";
            sql = sql + " '" + (mailfrom ?? string.Empty).Replace("'", "''") + "',";
            // The recipient is the appraiser's e-mail. A missing one becomes '', which
            // SendAsyncEmail later marks as 'Wrong Email Address'.
            sql = sql + " '" + (_AssesorEmail ?? string.Empty).Replace("'", "''") + "',";
            sql = sql + " 'Intimation',";
            sql = sql + " '1',";
            sql = sql + " ' '," ;
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "',";
            sql = sql + " '1',";
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "',";
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "',";
            sql = sql + " '',";
            sql = sql + " '',";
            sql = sql + " '',";
            sql = sql + "'1',";
            // Quotes inside the HTML, such as those around style values, are doubled so the whole
            // body stays one SQL literal.
            sql = sql + " '" + emailstr.Replace("'", "''") + "')";

            try
            {
                return InsertUpdateDeleteInHRMSDataTable(sql);
            }
            catch (Exception)
            {
                return 2;
            }

        }

        /// <summary>
        /// The same insert as InsertPendingEmpQuery, with the overdue sentence in place of the
        /// one-day sentence. A change to the layout or the column list applies to both builders.
        /// </summary>
        public int InsertPendingEmpQueryGeneral(string _Assesse, string _Assesor, string _FormTitle, string _SchStartDate, string _SchEndDate, string _AssesorEmail)
        {
            string mailfrom = string.Empty;
            string emailstr = string.Empty;

            mailfrom = System.Configuration.ConfigurationManager.AppSettings["mailFrom"];

            emailstr += "<html>";
            emailstr += "<head></head><form><body>";
            emailstr += " <table style=width: 100%>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Dear: <br> <b>" + _Assesor + ",<b></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Kindly Complete your Assesment / Actions. Your Action Taken Date Is Already Exceed With The Schedule End Date  </td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'><br></td></tr>";
            emailstr += " </table>";
            emailstr += " <table style='width: 100%; border: 0px solid black;'>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;width: 30%; border: 1px solid black;'><b>Assesee Name</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assesor Name</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assement Form</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assesment Start Date</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 10%; border: 1px solid black;'><b>Assesment End Date</b></td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri;width: 30%; border: 1px solid black;'><b>Email Address</b></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _Assesse + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _Assesor + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _FormTitle + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'> " + _SchStartDate + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'> " + _SchEndDate + "</td>";
            emailstr += " <td style='color: black;font: 10.5pt Calibri; border: 1px solid black;'>" + _AssesorEmail + "</td></tr>";
            emailstr += " </table>";
            emailstr += " <table style=width: 100%>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Assesment Intimation System Generated Email </td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>Best Regards,</td></tr>";
            emailstr += " <tr><td style='color: black;font: 10.5pt Calibri;'>HR Department</td></tr>";
            emailstr += " <tr><td ><br></td></tr>";
            emailstr += " </table><table><tr>";
            emailstr += " <td style='color: black;font: 9.5pt Calibri;'>";
            emailstr += " <br>";
            emailstr += " <br> ";
            emailstr += " *****This is a computer generated email message kindly do not reply to the sender*****  ";
            emailstr += " </td></tr></table></form></body></html>";

            string sql = "INSERT INTO ADMIN_MAILQUEUE(MQ_ID,MQ_QUEUEDDATE,MQ_STATUS,MQ_FROM,MQ_RECIPIENT,MQ_SUBJECT,MQ_TYPE,ENTEREDBY,ENTEREDON,MODIFIEDBY,MODIFIEDDATE,MQ_EXPIRY,NL_ID,NL_JOBEMP,RESUME_ID,CPY_ID,MQ_BODY) VALUES (";
            sql = sql + " '" + System.Guid.NewGuid() + "'," ;
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "'," ;
            sql = sql + " 'Pending',";
            sql = sql + " '" + (mailfrom ?? string.Empty).Replace("'", "''") + "',";
            sql = sql + " '" + (_AssesorEmail ?? string.Empty).Replace("'", "''") + "',";
            sql = sql + " 'Intimation',";
            sql = sql + " '1',";
            sql = sql + " ' '," ;
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "',";
            sql = sql + " '1',";
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "',";
            sql = sql + " '" + System.DateTime.Now.ToString("dd/MMM/yyyy") + "',";
            sql = sql + " '',";
            sql = sql + " '',";
            sql = sql + " '',";
            sql = sql + "'1',";
            sql = sql + " '" + emailstr.Replace("'", "''") + "')";

            try
            {
                // Returns the affected row count, or 2 when the insert throws, which
                // PerformanceEmailGeneration reads as a signal not to flag the row.
                return InsertUpdateDeleteInHRMSDataTable(sql);
            }
            catch (Exception)
            {
                return 2;
            }
        }


        /// <summary>
        /// Sets Email_intimation_Auto to '1' on every detail row with this schedule id and stage
        /// id, which GetPendingEmp's filter then excludes, so the reminder is not queued again.
        /// Null ids become '' and quotes are doubled. Returns the number of rows changed, or 2
        /// after logging when the update throws.
        /// </summary>
        public int UPDATEFLAG(string _CandidateId, string _SchId, string _plnstgId)
        {
            string sql = "update PRFM_ASMNTSCHDETAIL set Email_intimation_Auto='1' where  Asmsch_ID='" + (_SchId ?? string.Empty).Replace("'", "''") + "' and PLNSTG_ID='" + (_plnstgId ?? string.Empty).Replace("'", "''") + "'";
            try
            {
                return InsertUpdateDeleteInHRMSDataTable(sql);
            }
            catch (Exception ex)
            {
                if (System.Configuration.ConfigurationManager.AppSettings["FileCreateTag"] == "1")
                    CreatLogFile(ex.Message);
                return 2;
            }
        }

        #endregion perfomance autient

        #endregion

        #region Generated Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is the container created in InitializeComponent. It is disposed only on
            // an explicit Dispose, when disposing is true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets the name the service runs under and turns on pause and continue, which makes
        /// ServiceBase route pause and continue requests to OnPause and OnContinue.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // HRMSEmailService
            // 
            this.ServiceName = "HRMSEmailService";
            this.CanPauseAndContinue = true;

        }

        #endregion Generated Code
    }
}
