using System.Data.Common;
using System.Net.Sockets;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Domain;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Turns a failure of the start or of a sign-in into the text the user reads, and tells a database
/// fault (the server cannot be reached, refuses the login, or has no such database) from the rest.
/// </summary>
public static class FailureMessage
{
    public static bool IsDatabaseFault(Exception exception)
    {
        for (var current = exception; current is not null; current = current.InnerException)
        {
            if (current is DbException or SocketException) return true;
            // EF wraps the provider's fault; its own types are named for the database.
            if (current.GetType().FullName?.StartsWith("Microsoft.EntityFrameworkCore", StringComparison.Ordinal) == true)
                return true;
        }

        return false;
    }

    /// <summary>
    /// A business rule's key is shown in the current language; a database fault and anything else
    /// get a general text, followed by the fault's own message when there is one.
    /// </summary>
    public static string Describe(Exception? exception)
    {
        var language = LanguageLocalizer.Instance;
        if (exception is null) return language["UnexpectedError"];
        if (exception is AppException business) return language[business.Message];

        var text = IsDatabaseFault(exception) ? language["DatabaseUnreachable"] : language["UnexpectedError"];
        var detail = Innermost(exception).Message;
        return string.IsNullOrWhiteSpace(detail) ? text : $"{text}\n{detail}";
    }

    private static Exception Innermost(Exception exception)
    {
        while (exception.InnerException is not null) exception = exception.InnerException;
        return exception;
    }
}
