/*
 * Follows InnerException links recursively and returns the innermost exception, or the exception
 * itself when it has none.
 */
using System;





namespace HRMSEmailService
{
    public static class ExceptionExtensions
    {

        public static Exception GetOriginalException(this Exception ex)
        {

            if (ex.InnerException == null) return ex;

            else return GetOriginalException(ex.InnerException);

        }//end

    }//end class


}//end namespace
