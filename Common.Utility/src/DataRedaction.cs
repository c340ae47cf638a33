using System;
using System.Linq;
using System.Text;

namespace Common.Utility
{
    /// <summary> Provides methods to easily redact data which may contain PII. </summary>
    public static class DataRedaction
    {
        /// <summary>
        /// Redacts the email following this general pattern "j*****e@d*****n.com";
        /// Where the first and last letters before the @ character and of the domain name are plain text.
        /// </summary>
        /// <param name="email">The email to redact; if null or whitespace is entered, we simply return the email back.</param>
        /// <param name="redactWithCharacter">The character to use for redaction; defaults to an asterisk.</param>
        /// <returns>The resulting redaction.</returns>
        public static string RedactEmail(string email, char redactWithCharacter = '*')
        {
            if(string.IsNullOrWhiteSpace(email))
            {
                return email;
            }

            int atIndex = email.IndexOf('@');

            // If we find an '@', then we're likely dealing with an email otherwise, we'll redact the whole string
            if (atIndex > 0)
            {
                var result = new StringBuilder();

                // Redact everything till the @ sign, preserving the first and last characters
                result.Append(Redact(email.Substring(0, atIndex), 1, 1, redactWithCharacter));

                // Append the '@' character
                result.Append("@");

                // If the domain still has characters after the '@', handle the domain redaction too
                if (atIndex + 1 < email.Length)
                {
                    var domain = email.Substring(atIndex + 1);
                    result.Append(RedactDomain(domain, 1, 1, redactWithCharacter));
                }

                return result.ToString();
            }

            // Assume the data isn't an email but still redact all but the first and last characters.
            return Redact(email, 1, 1, redactWithCharacter);
        }

        /// <summary>
        /// Redacts portions of a domain name, preserving (and not redacting) the .com, .net, etc at the end.
        /// </summary>
        /// <param name="domain">The domain to redact; if null or whitespace is entered, we simply return the domain back.</param>
        /// <param name="preserveLeadingCount">The preserve leading count.</param>
        /// <param name="preserveTrailingCount">The preserve trailing count.</param>
        /// <param name="redactWithCharacter">The character to use for redaction; defaults to an asterisk.</param>
        public static string RedactDomain(string domain, int preserveLeadingCount, int preserveTrailingCount, char redactWithCharacter = '*')
        {
            // Sanity check input
            if (string.IsNullOrWhiteSpace(domain))
            {
                return domain;
            }

            // Find the last instance of '.' in the provided string
            int lastDotIndex = domain.LastIndexOf('.');
            int preserveFromIndex = domain.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? 4 : 0;

            // If we found at least one '.' character, we'll redact everything between entry and the last found '.'
            if (lastDotIndex > preserveFromIndex)
            {
                string redactedSite = Redact(domain.Substring(preserveFromIndex, lastDotIndex - preserveFromIndex), preserveLeadingCount, preserveTrailingCount, redactWithCharacter) + domain.Substring(lastDotIndex);

                if (preserveFromIndex > 0)
                {
                    return domain.Substring(0, preserveFromIndex) + redactedSite;
                }

                return redactedSite;
            }
            else
            {
                // Assume the entered data isn't a domain and redact everything
                return Redact(domain, preserveLeadingCount, preserveTrailingCount, redactWithCharacter);
            }
        }

        /// <summary>
        /// Redacts the phone numer.
        /// </summary>
        /// <param name="phoneNumber">The phone numer to redact; if null or whitespace is entered, we simply return the phone number back.</param>
        /// <param name="redactWithCharacter">The character to use for redaction; defaults to an asterisk.</param>
        /// <returns>The resulting redaction.</returns>
        public static string RedactPhoneNumer(string phoneNumber, char redactWithCharacter = '*')
        {
            // Sanity check inut
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return phoneNumber;
            }

            int subStart = -1;
            int subEnd = -1;

            // All possible number characters in phone numbers
            char[] numberChars = "0123456789".ToCharArray();
            StringBuilder sb = new StringBuilder();

            // Used to determine first sequence
            bool isFirstSequence = true;

            // The loop runs one past the end so that the final run of digits is flushed through
            // the else branch.
            for (int i = 0; i <= phoneNumber.Length; i++)
            {
                var isEndOfString = i == phoneNumber.Length;

                // We're still dealing with numbers as we're not at the end of the string yet
                if (!isEndOfString && numberChars.Contains(phoneNumber[i]))
                {
                    // Mark the front of the sequence, if not already marked
                    if (subStart < 0)
                    {
                        subStart = i;
                    }

                    // Mark the end of the sequence until we encounter the next sequence
                    subEnd = i;
                }
                else
                {
                    // If we're at the end of the sequence, the string or a char isn't part of the number, redact & append the proccessed number.
                    if (subStart >= 0 && subEnd >= 0)
                    {
                        // Example: "(123) 456-7890" becomes "(1**) ***-*890". The first run keeps
                        // its first digit, middle runs are fully redacted and the last run keeps
                        // three. Only ASCII 0-9 count as digits.
                        string numberArea = phoneNumber.Substring(subStart, subEnd - subStart + 1);

                        // Handles the first sequence, where we have things like: (123) - leading chars we want to preserve
                        if (isFirstSequence)
                        {
                            // If it's the first sequence and the end of the string:
                            if (isEndOfString)
                            {
                                // A number that is a single run keeps one leading and three
                                // trailing digits: "5551234567" becomes "5******567".
                                sb.Append(DataRedaction.Redact(numberArea, 1, 3, redactWithCharacter));
                                isFirstSequence = false;
                            }

                            // If it's the first sequence but there are multiple sequences to come
                            else if (numberArea.Length > 1)
                            {
                                sb.Append(DataRedaction.Redact(numberArea, 1, 0, redactWithCharacter));
                                isFirstSequence = false;
                            }

                            // If it's the first sequence, with a length of 1 so likely just a leading 1 for the country code: we don't redact it.
                            else
                            {
                                // isFirstSequence stays true here, so the next run is also treated
                                // as the first: "1 555 123 4567" becomes "1 5** *** *567".
                                sb.Append(numberArea);
                            }
                        }

                        // If it's at the end of the string (and not the first (1..1)), redact all but the last 3 characters
                        else if (isEndOfString)
                        {
                            sb.Append(DataRedaction.Redact(numberArea, 0, 3, redactWithCharacter));
                        }
               
                        // Otherwise just redact everything
                        else
                        {
                            sb.Append(DataRedaction.Redact(numberArea, 0, 0, redactWithCharacter));
                        }
                    }

                    // Reset the sequence markers once we've redacted a number
                    subStart = -1;
                    subEnd = -1;

                    // The non-digit that ended the run is copied verbatim, so separators and
                    // brackets survive.
                    if (!isEndOfString)
                    {
                        sb.Append(phoneNumber[i]);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Performs basic string redaction
        /// </summary>
        /// <param name="content">The content to redact; if null or whitespace is entered, we simply return the content back.</param>
        /// <param name="preserveLeadingCount">Number of characters to preserve at the front, 0..Len</param>
        /// <param name="preserveTrailingCount">Number of characters to preserve at the end, 0..Len</param>
        /// <param name="redactWithCharacter">The character to use for redaction; defaults to an asterisk.</param>
        /// <returns>The redacted content.</returns>
        public static string Redact(string content, int preserveLeadingCount, int preserveTrailingCount, char redactWithCharacter = '*')
        {
            // Sanity check input
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }

            int length = content.Length;
            // Both counts are clamped to 0..length. When leading plus trailing reaches the length
            // nothing is redacted, e.g. "ab" with 1 and 1 stays "ab".
            preserveLeadingCount = Math.Min(Math.Max(preserveLeadingCount, 0), length);
            preserveTrailingCount = Math.Min(Math.Max(preserveTrailingCount, 0), length);

            char[] redacted = content.ToCharArray();

            for (int i = preserveLeadingCount; i < (length - preserveTrailingCount); i++)
            {
                redacted[i] = redactWithCharacter;
            }

            return new string(redacted);
        }
    }
}
