using System.Text.RegularExpressions;
using Abp.Extensions;

namespace cytaVex.Validation;

public static class ValidationHelper
{
    public const string EmailRegex =
        "^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$";

    /// <summary>
    /// Null or empty returns false before the pattern runs; a new Regex is built on every call.
    /// </summary>
    public static bool IsEmail(string value)
    {
        if (value.IsNullOrEmpty())
        {
            return false;
        }

        return new Regex(EmailRegex).IsMatch(value);
    }
}
