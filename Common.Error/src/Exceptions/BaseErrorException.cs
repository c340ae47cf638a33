/*
 * Base for the library's error exceptions, plus static helpers that turn exceptions into text or
 * JSON. The list constructors join the text of every given exception into the message and wrap the
 * list in an AggregateException as the inner exception. The text form walks InnerException chains
 * recursively, and the JSON forms go through SerializableError with null fields left out.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Common.Error.Interfaces;

namespace Common.Error.Exceptions
{
    public abstract class BaseErrorException : Exception, IErrorException
    {
        /// <summary>
        /// Message is the concatenated GetExceptionError text of every listed exception, in
        /// enumeration order.
        /// </summary>
        protected BaseErrorException(IEnumerable<Exception> exceptions) : base(BaseErrorException.GetExceptionErrors(exceptions), new AggregateException(exceptions))
        {
            Init(BaseErrorException.GetExceptionErrors(exceptions));
        }
        protected BaseErrorException(string message) : base(message)
        {
            Init(message);
        }
        protected BaseErrorException(string message, Exception innerException) : base(message, innerException)
        {
            Init(message);
        }

        protected BaseErrorException(string message, IEnumerable<Exception> innerExceptions) : base(message, new AggregateException(innerExceptions))
        {
            Init(message);
        }

        void Init(string message)
        {
        }
        /// <summary>
        /// Exception.ToString is replaced so this exception prints its message, stack and inner
        /// chain in the same layout as GetExceptionError output elsewhere.
        /// </summary>
        public override string ToString()
        {
            return BaseErrorException.GetExceptionError(this);
        }
        /// <summary>
        /// A null input gives "", and so does an empty sequence. Entries are appended with no
        /// separator beyond each one's trailing newline.
        /// </summary>
        public static string GetExceptionErrors(IEnumerable<Exception> exceptions)
        {

            string retString = String.Empty;
            if (exceptions != null)
            {
                foreach (Exception e in (exceptions))
                {
                    retString += GetExceptionError(e);
                }
            }
            return retString;
        }

        /// <summary>
        /// A null input yields "{}", while any non-null sequence serializes as a JSON array, so an
        /// empty one yields "[]".
        /// </summary>
        public static string GetExceptionErrorsJSON(IEnumerable<Exception> exceptions)
        {
            string retString = "{}";
            if (exceptions != null)
            {
                retString = JsonConvert.SerializeObject(GetSerializableErrors(exceptions), ErrorConstants.JSON_SERIALIZER_SETTINGS);
            }
            return retString;
        }

        public static IEnumerable<SerializableError> GetSerializableErrors(IEnumerable<Exception> exceptions)
        {
            List<SerializableError> errors = new List<SerializableError>();
            if (exceptions != null)
            {
                foreach (Exception e in (exceptions))
                {
                    errors.Add(new SerializableError(e));
                }
            }
            return errors;
        }

        /// <summary>
        /// Example: A wrapping B gives " Message: A\n Stack: ...\n Inner Exception:  Message: B\n
        /// Stack: ...\n". The recursion stops at a null InnerException, which returns "". An
        /// exception that was never thrown has a null StackTrace, which concatenates as empty.
        /// </summary>
        public static string GetExceptionError(Exception exception)
        {
            string retString = String.Empty;
            if (exception != null)
            {
                retString = " Message: " + exception.Message + "\n";
                retString = retString + " Stack: " + exception.StackTrace + "\n";
                string innerException = GetExceptionError(exception.InnerException);
                retString += String.IsNullOrEmpty(innerException) ? String.Empty : " Inner Exception: " + innerException;
            }
            return retString;
        }

        public static string GetExceptionErrorAsJSON(Exception exception)
        {
            string retString = "{}";
            if (exception != null)
            {
                retString = new SerializableError(exception).ToString();
            }
            return retString;
        }

        /// <summary>
        /// Returns null for a null input, whereas GetExceptionErrorAsJSON returns "{}" in that
        /// case.
        /// </summary>
        public static SerializableError GetSerializableException(Exception exception)
        {
            SerializableError serError = null;
            if (exception != null)
            {
                serError = new SerializableError(exception);
            }
            return serError;
        }
    }
}
