using System;

namespace TORSADEX.HR.HRIS.CORE
{
    public static class Utilities
    {
        /// <summary>
        /// The text to show for an exception's message: its first line, or a general text when the
        /// message is blank.
        /// </summary>
        public static String GetExceptionMessage(String _message)
        {
            if (_message == null || _message.Trim() == "")
            {
                return "An unknown error occurred.";
            }
            return _message.Trim().Split(new[] { '\r', '\n' })[0];
        }
    }
}
