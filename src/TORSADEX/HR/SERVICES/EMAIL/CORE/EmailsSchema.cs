/*
 * Plain property bag carried as an envelope's master into EmailsData, with no checks on any value.
 * The data methods each read their own subset. GenerateEmails uses Case, RecipientIds, Subject,
 * TemplateId and DocKeyValue. SendEmailToEmployees uses EmailFrom, RecipientEmail, Subject and
 * EmailBody. GenerateEmails_ByDocId uses Case, RecipientIds, SenderIds, Subject, UserID and
 * EmailBody.
 */
using System;
using TORSADEX.HR.HRIS.CORE;

namespace TORSADEX.HR.SERVICES.EMAIL.CORE
{
    public class EmailsSchema
    {
        /// <summary>
        /// Comma-separated id list. Blanks and single quotes around each id are stripped before the
        /// ids become query parameters.
        /// </summary>
        private String _recipientids;
        private String _senderids;
        /// <summary>
        /// Compared case-insensitively against "Applicants" or "Employees" to choose which table
        /// recipients come from.
        /// </summary>
        private String _case;
        private String _subject;
        private Int32 _docId;
        private Int32 _templateId;
        /// <summary>
        /// Matched against RPT_DOCUMENT.DOC_KEYVALUES as one whole string.
        /// </summary>
        private String _dockeyvalue;
        /// <summary>
        /// Used as given, with no lookup, when queuing a single message.
        /// </summary>
        private String _recipientemail;
        private String _emailbody;
        private String _emailfrom;
        private String _userid;
        public String RecipientIds
        {
            get { return _recipientids; }
            set { _recipientids = value; }
        }
        public String SenderIds
        {
            get { return _senderids; }
            set { _senderids = value; }
        }
        public String Case
        {
            get { return _case; }
            set { _case = value; }
        }
        public String Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        public Int32 DocId
        {
            get { return _docId; }
            set { _docId = value; }
        }
        public Int32 TemplateId
        {
            get { return _templateId; }
            set { _templateId = value; }
        }
        public String DocKeyValue
        {
            get { return _dockeyvalue; }
            set { _dockeyvalue = value; }
        }
        public String RecipientEmail
        {
            get { return _recipientemail; }
            set { _recipientemail = value; }
        }
        public String EmailBody
        {
            get { return _emailbody; }
            set { _emailbody = value; }
        }
         public String EmailFrom
        {
            get { return _emailfrom; }
            set { _emailfrom = value; }
        }
         public String UserID
         {
             get { return _userid; }
             set { _userid = value; }
         }
   }
}
