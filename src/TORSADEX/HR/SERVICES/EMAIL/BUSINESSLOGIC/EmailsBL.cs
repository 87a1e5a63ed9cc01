/*
 * Each of the three email operations asks EmailsDataFactory for a new data object, casts it to
 * IDBEmails and passes the envelope straight through, returning the data layer's integer result
 * unchanged. The IBLOperations members do nothing with the envelope and return 0 or null.
 */
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.SERVICES.EMAIL.CORE;
using TORSADEX.HR.SERVICES.EMAIL.DATA;

namespace TORSADEX.HR.SERVICES.EMAIL.BUSINESSLOGIC
{
    internal class EmailsBL : IBLEmails
    {
        #region IBLOperations Members

        public int Insert(IEnvelope _envelope)
        {
            return 0;
        }

        public int Edit(IEnvelope _envelope)
        {
            return 0;
        }

        public int Remove(IEnvelope _envelope)
        {
            return 0;
        }

        public IEnvelope GetByID(IEnvelope _envelope)
        {
            return null;
        }

        public IEnvelope GetAll(RecordStatus _status)
        {
            return null;
        }

        public int GenerateEmails(IEnvelope _envelope)
        {
            // No data object is shared between calls; each call builds its own.
            IDBEmails obj = EmailsDataFactory.GetEmailsData() as IDBEmails;
            return obj.GenerateEmails(_envelope);
        }
        public int SendEmailToEmployees(IEnvelope _envelope)
        {
            IDBEmails obj = EmailsDataFactory.GetEmailsData() as IDBEmails;
            return obj.SendEmailToEmployees(_envelope);
        }
        public int GenerateEmails_ByDocId(IEnvelope _envelope)
        {
            IDBEmails obj = EmailsDataFactory.GetEmailsData() as IDBEmails;
            return obj.GenerateEmails_ByDocId(_envelope);
        }

        #endregion
    }
}
