using System;

namespace Common.Utility
{
    /// <summary>
    /// Convert Nonreferrable value to Reference, normaly attribute value only valid primitive value so for reference value or objec typle we should use this class as wrapper
    /// </summary>
    /// <typeparam name="TNonRef"></typeparam>
    public class RefConverter<TNonRef> where TNonRef : struct
    {
        private TNonRef _value;

        public RefConverter(TNonRef value)
        {
            _value = value;
        }

        /// <summary>
        /// Because this is a class, every holder of the same instance sees a value assigned through
        /// Value.
        /// </summary>
        public TNonRef Value { get => _value; set => _value = value; }
    }

}
