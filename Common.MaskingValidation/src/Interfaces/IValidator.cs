namespace Common.MaskingValidation.Interfaces
{
    /// <summary>
    /// SetField stores the value that ValidateField then checks, so SetField must run first.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        ///     Forces each implementation to create a field and store it in _toValidate.
        /// </summary>
        void SetField(string toValidate);

        /// <summary>
        ///     Validates the passed value.
        /// </summary>
        void ValidateField(string toValidate);
    }
}
