/*
 * DateTime formatting helpers with default patterns; callers may pass any other format string.
 */
using Abp.Domain.Entities;
using System;

namespace cytaVex.Projects.Dtos;

public static class StringExtentions
{
    public static string DateFormat(this DateTime dateString,string format = "dd, MMM, yyyy")
    {
        // Month names follow the current culture because no format provider is passed.
        return dateString.ToString(format);
    }

    public static string DateTimeFormat(this DateTime dateString, string format = "dd, MMM, yyyy hh:mm:ss")
    {
        return dateString.ToString(format);
    }
}
