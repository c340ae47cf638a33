using System;
using System.Collections.Generic;
using System.Linq;
using Common.Error.Exceptions;

namespace Common.MaskingValidation
{
    /// <summary>
    ///     Provides basic functions for common input validation and checks for
    ///     nulls; implementations are used through the generic MaskBuilder class.
    /// </summary>
    public abstract class AbstractValidatorMask
    {
        /// <summary>
        /// Errors accumulate for the life of the instance; a new instance is created per value, so
        /// errors never carry over between values.
        /// </summary>
        private readonly List<ValidationException> _validationExceptions = new List<ValidationException>();
        private string _toValidate;

        /// <summary>
        ///     Gets the value being validated.
        /// </summary>
        protected string toValidate => _toValidate;

        /// <summary>
        ///     Gets access to all validation error exceptions in generator.
        /// </summary>
        public IEnumerable<ValidationException> ValidationErrors => _validationExceptions;

        /// <summary>
        ///     Gets access to all the validation error messages in the generator.
        /// </summary>
        public string ValidationErrorsString => BaseErrorException.GetExceptionErrors(_validationExceptions);

        /// <summary>
        ///     Adds a validation error.
        /// </summary>
        /// <param name="validationErrString">The validation error to add.</param>
        protected void AddValidationError(string validationErrString)
        {
            // The string overload wraps the message without an inner exception.
            AddValidationError(new ValidationException(validationErrString));
        }

        /// <summary>
        ///     Adds a validation error.
        /// </summary>
        /// <param name="validationException">The validation error to add.</param>
        protected void AddValidationError(ValidationException validationException)
        {
            _validationExceptions.Add(validationException);
        }

        /// <summary>
        ///     Returns the validity of the object.
        /// </summary>
        /// <returns>Whether the object is valid.</returns>
        public bool Valid => _validationExceptions.Count() == 0;

        /// <summary>
        ///     Stores the passed value and validates it.
        /// </summary>
        /// <param name="toValidate">The value to validate.</param>
        internal void SetFieldAndValidate(string toValidate)
        {
            // The value is stored before the null check so the field is set even if the check
            // throws.
            _toValidate = toValidate;
            // Error.Validation.Ck runs before ValidateField so derived validators receive a
            // non-empty value.
            Error.Validation.Ck(v => v.NullOrEmpty("The item to validate cannot be null.", toValidate));
            ValidateField(_toValidate);
        }

        /// <summary>
        ///     Validates the passed value.
        /// </summary>
        protected abstract void ValidateField(string toValidate);

        /// <summary>
        ///     Returns the normalized form of the validated data.
        /// </summary>
        /// <returns>The normalized data.</returns>
        internal abstract string Mask();
    }
}
