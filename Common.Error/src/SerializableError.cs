/*
 * Captures an exception as a JSON-ready record of its message, stack trace, type name and capture
 * time, nesting one record per inner exception through InternalError. ToString serializes the
 * record with null properties omitted.
 */
using System;
using Newtonsoft.Json;

namespace Common.Error
{
    // we need to build our of an exception (and as good as we can before it is caught)
    public class SerializableError
    {
        public SerializableError(Exception exception)
        {
            if (exception != null)
            {
                if (exception.InnerException != null)
                {
                    this.InternalError = new SerializableError(exception.InnerException);
                }

                // The time is when this record is built, not when the exception was thrown. A null
                // exception leaves it at DateTime's default, which is still serialized.
                UTCTime = DateTime.UtcNow;
                ErrorMessage = exception.Message;
                StackTrace = exception.StackTrace;
                ExceptionType = exception.GetType().Name;
            }
        }
        public DateTime UTCTime { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public string ExceptionType { get; set; }
        public SerializableError InternalError { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, ErrorConstants.JSON_SERIALIZER_SETTINGS);
        }
    }
}
