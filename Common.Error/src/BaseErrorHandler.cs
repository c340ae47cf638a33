/*
 * Collects handled exceptions on a stack and reports each one, logging it through the optional
 * ILogger or writing it to the console, then answering FAILURE. ToString joins the text of every
 * stored error using BaseErrorException's formatter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Common.Error.Exceptions;

namespace Common.Error
{
    public class BaseErrorHandler
    {
        protected readonly ILogger _logger;
        /// <summary>
        /// Enumerating a stack yields the newest item first, so Errors and ToString list the most
        /// recently handled exception first.
        /// </summary>
        private readonly Stack<Exception> _exceptions = new Stack<Exception>();
        protected BaseErrorHandler(ILogger logger = null)
        {
            _logger = logger;
        }

        public void ClearErrors()
        {
            _exceptions.Clear();
        }

        public IEnumerable<Exception> Errors()
        {
            return _exceptions;
        }
        public override string ToString()
        {
            return BaseErrorException.GetExceptionErrors(Errors());
        }

        protected bool IsInternalError(Exception e)
        {
            return e is BaseErrorException;
        }
        
        /// <summary>
        /// The exception is recorded before it is reported, so it stays in Errors until ClearErrors
        /// runs, whichever output path is taken.
        /// </summary>
        public virtual ErrorConstants.RetValEnum DefaultHandleError(Exception e)
        {
            _exceptions.Push(e);
            if (_logger != null)
            {
                _logger.LogError(BaseErrorException.GetExceptionError(e));
            }
            else
            {
                Console.WriteLine(BaseErrorException.GetExceptionError(e));
            }
            return ErrorConstants.RetValEnum.FAILURE;
        }

    }
}
