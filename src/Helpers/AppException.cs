using System;
using System.Globalization;

namespace RTLS.Api.Helpers
{
    // custom exception class for throwing application specific exceptions (e.g. for validation) 
    // that can be caught and handled within the application
    public class AppException : Exception
    {
        public AppException() : base() {}

        public AppException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message is a composite format string, so literal braces must be doubled. Arguments
        /// are formatted in the current culture.
        /// </summary>
        public AppException(string message, params object[] args) 
            : base(string.Format(CultureInfo.CurrentCulture, message, args))
        {
        }
    }
}
