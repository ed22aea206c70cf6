/*
 * Rough email check used by input validators. It returns true only for a non-empty string with no
 * forbidden characters, a length in range and a dot after the @.
 */
using System.Text.RegularExpressions;

namespace QuateVia.login
{
    public class EmailValidator
    {
        public static bool ValidateEmail(string email)
        {
            if(string.IsNullOrEmpty(email))
            {
                return false;
            }

            int atIndex = email.IndexOf('@');
            int dotIndex = email.LastIndexOf('.');
            int length = email.Length;

            // Rejects the whole string if it contains whitespace or any of < > " ( ) , : ; \ / [
            // ].
            Match match = Regex.Match(email, "^[^<>\"(),:;\\\\/<>\\s\\[\\]]*$");

            if(!match.Success)
            {
                return false;
            }

            // Premliminary length checks
            if (length <= 7 || length >= 254 || atIndex <= 0 || dotIndex <= atIndex || dotIndex >= length - 1)
            {
                return false;
            }

            return true;
        }
    }
}
