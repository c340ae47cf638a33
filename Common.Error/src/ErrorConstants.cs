using Newtonsoft.Json;

namespace Common.Error
{
    public class ErrorConstants
    {
        /// <summary>
        /// Null members are left out of the JSON, so a SerializableError with no inner error has no
        /// InternalError key.
        /// </summary>
        public static readonly JsonSerializerSettings JSON_SERIALIZER_SETTINGS = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Zero is FAILURE, so a default or unset value reads as failure.
        /// </summary>
        public enum RetValEnum // standard for all returns enums in the many APIs implmented
        {
            FAILURE = 0,
            SUCCESS = 1,
            EXIT = 2,
            Fatal = 3
        }
    }
}
