using System;



using System.Text;

using System.Diagnostics;

namespace HRMSEmailService
{
    /// <summary>

    /// This class create the and throught windows events logs

    /// </summary>

    public class EventLogHelper : IDisposable
    {

        //**************************** variables *************

        private string sApplicationName = "Application Name is undefine";
        /// <summary>
        /// Each field starts with a placeholder text so an unset value shows in the log instead of
        /// an empty line.
        /// </summary>
        private string sPageName = "Page Name is undefine";
        private string sNameSpace = "Namespace is undefine";
        private string sMethodName = "Method Name is undefine";
        private string sMessage = "Message is undefine";

        /// <summary>
        /// Guards Dispose so the clearing work runs only once per instance.
        /// </summary>
        private bool isDisposed = false;

        //**************************** Constructors *************

        public EventLogHelper():base()
        { }

        /// <summary>
        /// Fills the four context values that compileCompleteMessage writes ahead of every entry.
        /// </summary>
        public EventLogHelper
            (string getApplicationName,
            string getPageName,
            string getNameSpace,
            string getMethodName)
        {

            ApplicationName = getApplicationName;
            PageName = getPageName;
            NameSpace = getNameSpace;
            MethodName = getMethodName;

        }//end construtor


        //**************************** Properties *************
        /// <summary>
        /// Use to get or set Application name
        /// </summary>
        public string ApplicationName
        {
            get { return sApplicationName; }
            set { sApplicationName = value; }

        }//end

        /// <summary>
        /// Use to get or set the Page Name
        /// </summary>
        public string PageName
        {
            get { return sPageName; }
            set { sPageName = value; }

        }//end

        /// <summary>
        /// Use to get or set the namespace (can contain the name of the class)
        /// </summary>
        public string NameSpace
        {
            get { return sNameSpace; }
            set { sNameSpace = value; }

        }//end

        /// <summary>
        /// Use to get or set the method name.
        /// </summary>
        public string MethodName
        {
            get { return sMethodName; }
            set { sMethodName = value; }

        }//end

        /// <summary>
        /// Use to get or set the message.
        /// </summary>
        public string Message
        {
            get { return sMessage; }
            set { sMessage = value; }

        }//end

        //**************************** public methods *************
        public string compileCompleteMessage()
        {

            // Builds one line per field in the order page, namespace, method, message, each ending
            // with a newline so appended exception lines start on their own line.
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.AppendFormat("Page Name :: {0}", sPageName).AppendLine().AppendFormat("NameSpace :: {0}", NameSpace).AppendLine().AppendFormat("Method Name :: {0}", MethodName).AppendLine().AppendFormat("Message :: {0}", Message).AppendLine();

            return strBuilder.ToString();
        }//end func

        /// <summary>
        /// Use to create event logs for information. 
        /// Uses the application name, page name, namespace, method name and message set on this object.
        /// </summary>
        /// <returns>Number 1 means success and -1 means faliure.</returns>
        public int createEventLogForInformation()
        {
            // Any failure, such as a source that cannot be registered or written, is swallowed and
            // reported as -1 so logging never throws into the caller.
            try
            {

                string strCompletedInfo = compileCompleteMessage();
                // ApplicationName is used as the event source, so it must not be null or empty or
                // the write fails and -1 is returned.
                EventLog.WriteEntry(ApplicationName, strCompletedInfo, EventLogEntryType.Information);



                return 1;

            }
            catch
            {

                return -1;

            }//end try catch
        }//end func

        /// <summary>
        /// Use to create event logs for exceptions. 
        /// You must supply exception object.
        /// </summary>
        /// <param name="ex">The exception object you want to write in event logs</param>
        /// <returns>Number 1 means success and -1 means faliure.</returns>
        public int createEventLogForError(Exception ex)
        {
            // A null ex makes the first property access throw, which lands in the catch and
            // returns -1.
            try
            {

                string strCompletedInfo = compileCompleteMessage();
                StringBuilder strAppended = new StringBuilder(strCompletedInfo);

                // The stack trace line has no trailing newline because it is the last part of the
                // entry.
                strAppended
                    .AppendFormat("Exception Source :: {0}", ex.Source).AppendLine()
                    .AppendFormat("Exception Message :: {0}", ex.Message).AppendLine()
                    .AppendFormat("Exception StackTrace :: {0}", ex.StackTrace);



                EventLog.WriteEntry(ApplicationName, strAppended.ToString(), EventLogEntryType.Error);

                strAppended = null;

                return 1;


            }
            catch
            {

                return -1;

            }//end try catch
        }//end

        /// <summary>
        /// Use to create event logs for errors described by a message.
        /// </summary>
        /// <param name="_msg">The error message you want to write in event logs</param>
        /// <returns>Number 1 means success and -1 means faliure.</returns>
        public int createEventLogForError(string _msg)
        {
            // Same layout as the exception overload, but the source line is a fixed text and only
            // the message is added.
            try
            {

                string strCompletedInfo = compileCompleteMessage();
                StringBuilder strAppended = new StringBuilder(strCompletedInfo);

                strAppended
                    .AppendFormat("Exception Source :: {0}", "Candidate Sync Service").AppendLine()
                    .AppendFormat("Exception Message :: {0}", _msg);



                EventLog.WriteEntry(ApplicationName, strAppended.ToString(), EventLogEntryType.Error);

                strAppended = null;

                return 1;


            }
            catch
            {

                return -1;

            }//end try catch
        }//end


        //**************************** clenup ************
        public void Dispose()
        {

            // Finalization is suppressed because the class holds no unmanaged state.
            this.Dispose(true);
            GC.SuppressFinalize(this);

        }//end

        protected virtual void Dispose(bool disposing)
        {

            // Clears the setters and backing fields; after this the properties return null instead
            // of the placeholder texts.
            if (!isDisposed)
            {
                try
                {

                    ApplicationName = null;
                    NameSpace = null;
                    MethodName = null;
                    PageName = null;
                    Message = null;

                    sApplicationName = null;
                    sNameSpace = null;
                    sMethodName = null;
                    sPageName = null;
                    sMessage = null;

                }//end try block
                catch { }//end catch block
            }//end condition

            // Set outside the check so a second call is a no-op.
            isDisposed = true;

        }//end

    }//end class
}//end namespace
