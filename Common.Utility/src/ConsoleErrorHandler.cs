/*
 * Turns any exception into a failure exit code: BaseErrorHandler's DefaultHandleError handles it
 * with UtilityConstants.LOG, its error text is printed, and UTILITY_FAILURE is always returned.
 */
using Common.Error;
using Microsoft.Extensions.Configuration;
using System;

namespace Common.Utility
{
    public class ConsoleErrorHandler : BaseErrorHandler
    {
        public ConsoleErrorHandler() : base(UtilityConstants.LOG)
        {
        }

        public int ErrorHandle(Exception E)
        {
            int returnVal = UtilityConstants.UTILITY_FAILURE;
            DefaultHandleError(E);
            System.Console.WriteLine(Common.Error.Exceptions.BaseErrorException.GetExceptionError(E));
            return returnVal;
        }
    }
}
