/*
 * Extension that formats a DateTime. The default pattern is day, abbreviated month name, year and
 * 12-hour time, following the current culture.
 */
namespace CytaVex.Projects.Dtos;

public static class StringExtentions
{
    public static string DateTimeFormat(this DateTime dateString, string format = "dd, MMM, yyyy hh:mm:ss")
    {
        return dateString.ToString(format);
    }
}
