/*
 * Each call returns a new business-logic object for emails or generated letters, typed only as the
 * shared IBLOperations interface.
 */
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.SERVICES.EMAIL.CORE;

namespace TORSADEX.HR.SERVICES.EMAIL.BUSINESSLOGIC
{
    public static class EmailsBLFactory
    {
        public static IBLOperations GetEmailsBL()
        {
            return new EmailsBL();
        }

        public static IBLOperations GetGenLettersBL()
        {
            return new GenLettersBL();
        }
    }
}
