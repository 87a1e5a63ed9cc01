/*
 * Each call returns a new EmailsData or GenLettersData, typed as ICRUDOperations so callers cast
 * it to the interface they need.
 */
using TORSADEX.HR.HRIS.CORE;

namespace TORSADEX.HR.SERVICES.EMAIL.DATA
{
    public static class EmailsDataFactory
    {
        public static ICRUDOperations GetEmailsData()
        {
            return new EmailsData();
        }

        public static ICRUDOperations GetGenLettersData()
        {
            return new GenLettersData();
        }
    }
}
