/*
 * Gathers argument checks run inside one callback and turns their failures into a single
 * exception. Ck creates a fresh Validation, hands it to the callback, then EndCk inspects what the
 * checks left behind. Each check comes in a collecting form, which appends its exception to a list
 * and may raise a shared fatal flag, and a Throw form, which throws at once and ends the callback.
 * When the callback returns, any collected failures are thrown together, as the fatal kind once
 * the flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Common.Error.Exceptions;

namespace Common.Error
{
    public sealed class Validation 
    {
        /// <summary>
        /// Set once a fatal check fails and never cleared, so EndCk throws a fatal error whenever
        /// any collected failure is fatal.
        /// </summary>
        private bool _fatal = false;
        /// <summary>
        /// Failures recorded by the collecting checks, in call order. EndCk reads the list once,
        /// after the callback has returned.
        /// </summary>
        private readonly List<Exception> _exceptions = new List<Exception>();

        internal void EndCk()
        {
            var exception = CreateToThrow();
            if (exception != null)
            {
                throw exception;
            }
        }
        /// <summary>
        /// The choice rests on the fatal flag alone, so a single fatal check sends every collected
        /// failure, fatal or not, into the fatal path.
        /// </summary>
        private BaseErrorException CreateToThrow()
        {
            BaseErrorException exception = null;

            if (_fatal)
            {
                exception = CreateFatalToThrow();
            }
            else
            {
                exception = CreateNormalToThrow();
            }
            return exception;
        }

        /// <summary>
        /// Throws rather than returns whenever anything was collected, so the null return is
        /// reached only with an empty list. A lone FatalErrorException is rethrown unchanged, a
        /// lone other failure is wrapped under "Validation Error", and two or more go into one
        /// FatalValidationException built from the whole list.
        /// </summary>
        private BaseErrorException CreateFatalToThrow()
        {
            if (_exceptions.Count > 0)
            {
                if (_exceptions.Count == 1)
                {
                    if (_exceptions[0] is FatalErrorException)
                    {
                        throw _exceptions[0];
                    }
                    else
                    {
                        throw new FatalValidationException("Validation Error", _exceptions[0]);
                    }
                }
                else
                {
                    throw new FatalValidationException(_exceptions);
                }
            }
            return null;
        }

        /// <summary>
        /// A lone ValidationException is thrown straight from here instead of being returned. A
        /// lone other failure is wrapped under "Validation Error", several are combined into one
        /// ValidationException, and an empty list returns null, so EndCk throws nothing.
        /// </summary>
        private BaseErrorException CreateNormalToThrow()
        {
            BaseErrorException exception = null;
            if (_exceptions.Count > 0)
            {
                if (_exceptions.Count == 1)
                {
                    if (_exceptions[0] is ValidationException)
                    {
                        throw _exceptions[0];
                    }
                    else
                    {
                        exception = new ValidationException("Validation Error", _exceptions[0]);
                    }
                }
                else
                {
                    exception = new ValidationException(_exceptions);
                }
            }
            return exception;
        }

        /// <summary>
        /// With a private constructor, instances come only from Ck, so EndCk runs on every
        /// Validation once its callback finishes.
        /// </summary>
        private Validation() { }

        /// <summary>
        /// Example: Ck(v =&gt; { v.Null("a", null); v.TrueFatal("b", false); }) collects two
        /// failures and sets the fatal flag, so EndCk throws one FatalValidationException holding
        /// both. A null callback does nothing and throws nothing.
        /// </summary>
        static public void Ck(Action<Validation> validationFunc)
        {
            if (validationFunc != null)
            {
                Validation validation = new Validation();
                validationFunc(validation);
                validation.EndCk();
            }
        }
        /// <summary>
        /// The string overloads build their exception on every call, even when the check passes.
        /// </summary>
        public void Null(string message, object toCheck)
        {
            Null(new ValidationException(message), toCheck);
        }

        /// <summary>
        /// Null sets _fatal only when the check fails.
        /// </summary>
        public void NullFatal(string message, object toCheck)
        {
            Null(new FatalValidationException(message), toCheck);
        }
        public void NullThrow(string message, object toCheck)
        {
            NullThrow(new ValidationException(message), toCheck);
        }

        public void NullFatalThrow(string message, object toCheck)
        {
            NullThrow(new FatalValidationException(message), toCheck);
        }
        /// <summary>
        /// A null errorException makes the check do nothing, even when toCheck is null. A passing
        /// check never clears a fatal flag set by an earlier check.
        /// </summary>
        public void Null(BaseErrorException errorException, Object toCheck)
        {
            if (toCheck == null && errorException != null)
            {
                _fatal = errorException is FatalErrorException ? true : _fatal;
                _exceptions.Add(errorException);
            }
        }
        public void NullThrow(BaseErrorException errorException, Object toCheck)
        {
            // Sets _fatal only when the check fails, so a passing check leaves how later
            // collected failures are thrown as it was.
            _fatal = toCheck == null && errorException is FatalErrorException ? true : _fatal;
            // The flag is set before the throw, so if the callback catches this exception, EndCk
            // still takes the fatal path.
            if (toCheck == null && errorException != null)
            {
                throw errorException;
            }
        }

        public void NullOrEmpty(string message, string toCheck)
        {
            NullOrEmpty(new ValidationException(message), toCheck);
        }

        public void NullOrEmptyFatal(string message, string toCheck)
        {
            NullOrEmpty(new FatalValidationException(message), toCheck);
        }
        public void NullOrEmptyThrow(string message, string toCheck)
        {
            NullOrEmptyThrow(new ValidationException(message), toCheck);
        }

        public void NullOrEmptyFatalThrow(string message, string toCheck)
        {
            NullOrEmptyThrow(new FatalValidationException(message), toCheck);
        }
        /// <summary>
        /// Fails only on null or ""; a whitespace string such as " " passes.
        /// </summary>
        public void NullOrEmpty(BaseErrorException errorException, string toCheck)
        {
            if (string.IsNullOrEmpty(toCheck) && errorException != null)
            {
                _fatal = errorException is FatalErrorException ? true : _fatal;
                _exceptions.Add(errorException);
            }
        }

        /// <summary>
        /// As with NullThrow, the flag is raised before throwing, so catching the exception inside
        /// the callback still leaves the run marked fatal.
        /// </summary>
        public void NullOrEmptyThrow(BaseErrorException errorException, string toCheck)
        {
            if (string.IsNullOrEmpty(toCheck) && errorException != null)
            {
                _fatal = errorException is FatalErrorException ? true : _fatal;
                throw errorException;
            }
        }

        public void NullOrEmptyContainer(string message, ICollection toCheck)
        {
            NullOrEmptyContainer(new ValidationException(message), toCheck);
        }

        public void NullOrEmptyContainerFatal(string message, ICollection toCheck)
        {
            NullOrEmptyContainer(new FatalValidationException(message), toCheck);
        }
        public void NullOrEmptyContainerThrow(string message, ICollection toCheck)
        {
            NullOrEmptyContainerThrow(new ValidationException(message), toCheck);
        }

        /// <summary>
        /// Leaves _fatal untouched: a failure is thrown at once.
        /// </summary>
        public void NullOrEmptyContainerFatalThrow(string message, ICollection toCheck)
        {
            NullOrEmptyContainerThrow(new FatalValidationException(message), toCheck);
        }
        /// <summary>
        /// Fails on a null collection or one whose Count is zero. For example, an empty
        /// List&lt;int&gt; is recorded, while a list holding one item passes.
        /// </summary>
        public void NullOrEmptyContainer(BaseErrorException errorException, ICollection toCheck)
        {
            if (errorException != null && (toCheck == null || (toCheck != null && toCheck.Count == 0)))
            {
                {
                    _fatal = errorException is FatalErrorException ? true : _fatal;
                    _exceptions.Add(errorException);
                }
            }
        }
        /// <summary>
        /// Throws without touching the fatal flag, so catching this exception inside the callback
        /// leaves EndCk's choice unchanged.
        /// </summary>
        public void NullOrEmptyContainerThrow(BaseErrorException errorException, ICollection toCheck)
        {
            if (errorException != null && (toCheck == null || (toCheck != null && toCheck.Count == 0)))
            {
                {
                    throw errorException;
                }
            }
        }

        /// <summary>
        /// A failure is recorded when toCheck is false, so pass the condition that must hold:
        /// True("count", n &gt; 0) fails for n = 0.
        /// </summary>
        public void True(string message, Boolean toCheck)
        {
            True(new ValidationException(message), toCheck);
        }

        public void TrueFatal(string message, Boolean toCheck)
        {
            True(new FatalValidationException(message), toCheck);
        }
        public void TrueThrow(string message, Boolean toCheck)
        {
            TrueThrow(new ValidationException(message), toCheck);
        }

        public void TrueFatalThrow(string message, Boolean toCheck)
        {
            TrueThrow(new FatalValidationException(message), toCheck);
        }


        public void True(BaseErrorException errorException, Boolean toCheck)
        {
            if (errorException != null && !toCheck)
            {
                _fatal = errorException is FatalErrorException ? true : _fatal;
                _exceptions.Add(errorException);
            }
        }

        /// <summary>
        /// Like NullOrEmptyContainerThrow, this throws without setting the fatal flag.
        /// </summary>
        public void TrueThrow(BaseErrorException errorException, Boolean toCheck)
        {
            if (errorException != null && !toCheck)
            {
                throw errorException;
            }
        }
    }
}
