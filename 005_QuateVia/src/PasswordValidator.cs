/*
 * Accepts a password only if it differs from the email, has 8 to 72 characters and scores at least
 * two strength points.
 */
using System;
using System.Linq;

public class PasswordValidator
{
    public const int MIN_PW_LEN = 8;
    public const int MAX_PW_LEN = 72;

    
    public static bool ValidatePassword(string password, string email)
    {
        // if it is the same as the email
        if (password.Equals(email, StringComparison.OrdinalIgnoreCase))
            return false;

        // if is not same len or longer
        if (password.Length < MIN_PW_LEN || password.Length > MAX_PW_LEN)
            return false;

        //rate password
        int rating = 0;

        if (password.Length >= 16)
            rating++;

        if (password.Length >= 24)
            rating++;

        if (password.Any(char.IsUpper))
            rating++;

        if (password.Any(char.IsLower))
            rating++;

        if (password.Any(char.IsDigit))
            rating++;

        // Any character that is neither letter nor digit adds two points. E.g. "abcdefg!" scores 3
        // and "abcdefg1" scores 2, while "abcdefgh" scores 1 and fails.
        if (!password.All(char.IsLetterOrDigit))
            rating += 2;

        return rating >= 2;
    }
    
}
