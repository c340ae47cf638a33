namespace Common.MaskingValidation.Interfaces
{
    /// <summary>
    /// Implementations return the normalized value.
    /// </summary>
    public interface IMask
    {
        /// <summary>
        ///     Returns the normalized form of the validated data.
        /// </summary>
        /// <returns>The normalized data.</returns>
        string Mask();
    }
}
