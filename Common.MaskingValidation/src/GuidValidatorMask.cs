/*
 * Accepts any string Guid.TryParse understands and masks it to the Guid's default lowercase
 * hyphenated form.
 */
using System;
using Common.Error.Exceptions;

namespace Common.MaskingValidation
{
    public class GuidValidatorMask : AbstractValidatorMask
    {
        protected override void ValidateField(string toValidate)
        {
            if (!Guid.TryParse(toValidate, out var id))
                AddValidationError(new ValidationException("Invalid username/userID for cognito: " + toValidate + ". "));
        }

        internal override string Mask()
        {
            // Throws FormatException when validation failed, so call Mask only on valid input.
            var id = Guid.Parse(toValidate);
            return id.ToString();
        }
    }
}
