using System;
using Common.Error.Exceptions;

namespace Common.Error
{
    public static class ExceptionHelper
    {
        public static string GetExceptionError(this Exception exception)
        {
            return BaseErrorException.GetExceptionError(exception);
        }
    }
}
