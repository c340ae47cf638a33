/*
 * Validates phone text with libphonenumber and masks valid numbers to national format, parsing the
 * stored input again in Mask.
 */
using Common.Error;
using PhoneNumbers;

namespace Common.MaskingValidation
{
    public class PhoneValidatorMask : AbstractValidatorMask
    {
        /// <summary>
        /// Default region applied when the text has no leading '+' country code.
        /// </summary>
        private static readonly string REGION = "US";
        private readonly PhoneNumberUtil _phoneNumberUtil;

        public PhoneValidatorMask()
        {
            _phoneNumberUtil = PhoneNumberUtil.GetInstance();
        }

        internal override string Mask()
        {
            // For input "+1 650 253 0000" this returns "(650) 253-0000".
            var phoneNumber = _phoneNumberUtil.Parse(toValidate, REGION);
            return _phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.NATIONAL);
        }

        protected override void ValidateField(string toValidate)
        {
            try
            {
                // Parse throws NumberParseException on unparseable text, recorded below as a
                // validation error.
                var phoneNumber = _phoneNumberUtil.Parse(toValidate, REGION);
                // Parse accepts numbers that fit no real numbering plan; IsValidNumber checks
                // length and prefix against the region's plan.
                if (!PhoneNumberUtil.GetInstance()
                    .IsValidNumber(phoneNumber))
                    AddValidationError(
                        new Error.Exceptions.ValidationException("The phone number: " + toValidate + ", is invalid."));
            }
            catch (NumberParseException e)
            {
                AddValidationError(
                    new Error.Exceptions.ValidationException("The phone number: " + toValidate + ", is invalid.", e));
            }
        }
    }
}
