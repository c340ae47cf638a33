/*
 * Checks that a string is exactly a bare email address by parsing it with MailAddress, recording
 * failures as validation errors and keeping the parsed address for Mask.
 */
using System;
using System.Net.Mail;
using Common.Error.Exceptions;

namespace Common.MaskingValidation
{
    public class EmailValidatorMask : AbstractValidatorMask
    {
        private string _maskedAddr;

        protected override void ValidateField(string toValidate)
        {
            try
            {
                var address = new MailAddress(toValidate);
                if (address.Address != toValidate)
                    AddValidationError("Error validating email: " + toValidate + ".");
                else
                    _maskedAddr = address.Address;
            }
            catch (Exception e)
            {
                AddValidationError(new ValidationException("Error validating email: " + toValidate + ".", e));
            }
        }

        internal override string Mask()
        {
            return _maskedAddr;
        }
    }
}
