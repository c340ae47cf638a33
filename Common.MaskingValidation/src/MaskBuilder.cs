/*
 * Builds a new validator of the given type per call, validates the input, then returns either the
 * validator for error checks or its masked value.
 */
namespace Common.MaskingValidation
{
    public static class MaskBuilder<TMaskingValidation> where TMaskingValidation : AbstractValidatorMask, new()
    {
        public static AbstractValidatorMask Validate(string toValidate)
        {
            var mask = new TMaskingValidation();
            mask.SetFieldAndValidate(toValidate);
            return mask;
        }

        public static string Mask(string toValidateMask)
        {
            return Validate(toValidateMask).Mask();
        }
    }
}
