/*
 * Holds the values of one mail-queue row in plain get/set properties with no checks.
 * AdminMailQueueData.Create reads every property and binds each to its MQ_ column, so a new
 * property also needs a column and a parameter there.
 */
using System;

namespace TORSADEX.HR.ADMIN.CORE
{
    /// <summary>
    /// One row of ADMIN_MAILQUEUE, the queue that the e-mail service sends from.
    /// </summary>
    public class AdminMailQueueSchema
    {
        /// <summary>
        /// Strings left null become DBNull in the insert, because the Database's AddInParameter
        /// turns a null value into DBNull.
        /// </summary>
        private String _mailqueueid;
        /// <summary>
        /// An unset DateTime, here or in MailQueueExpiry, stays DateTime.MinValue and is passed to
        /// the insert as it is.
        /// </summary>
        private DateTime _mailqueuedate;
        private String _mailqueuestatus;
        private String _mailqueuefrom;
        /// <summary>
        /// The field and property are spelled Recipent, and Create reads MailQueueRecipent into
        /// MQ_RECIPIENT, so a rename must change both places.
        /// </summary>
        private String _mailqueuerecipent;
        private String _mailqueuesubject;
        private String _mailqueuebody;
        private DateTime _mailqueueexpiry;
        private String _mailqueueenteredby;
        public String MailQueueID
        {
            get { return _mailqueueid; }
            set { _mailqueueid = value; }
        }
        public DateTime MailQueueDate
        {
            get { return _mailqueuedate; }
            set { _mailqueuedate = value; }
        }
        public String MailQueueStatus
        {
            get { return _mailqueuestatus; }
            set { _mailqueuestatus = value; }
        }
        public String MailQueueFrom
        {
            get { return _mailqueuefrom; }
            set { _mailqueuefrom = value; }
        }
        public String MailQueueRecipent
        {
            get { return _mailqueuerecipent; }
            set { _mailqueuerecipent = value; }
        }
        public String MailQueueSubject
        {
            get { return _mailqueuesubject; }
            set { _mailqueuesubject = value; }
        }
        public String MailQueueBody
        {
            get { return _mailqueuebody; }
            set { _mailqueuebody = value; }
        }
        public DateTime MailQueueExpiry
        {
            get { return _mailqueueexpiry; }
            set { _mailqueueexpiry = value; }
        }
        public String MailQueueEnteredBy
        {
            get { return _mailqueueenteredby; }
            set { _mailqueueenteredby = value; }
        }
    }
}
