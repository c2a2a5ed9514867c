using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CytaVex.Crm.Dtos;
using CytaVex.Formatting;

namespace CytaVex.Crm;

/// <summary>
/// Turns overdue instalments into the text handed to whatsapp / an SMS link.
/// </summary>
public static class ReminderMessage
{
    private static readonly CultureInfo Money = FrenchTypography.French;

    /// <summary>
    /// Digits only, international. A wa.me / sms: link with "0661…" or
    /// "+213…" in it opens the client on a dead number or the wrong country,
    /// so this is guarded at the source rather than left to every channel.
    /// </summary>
    public static string NormalizePhone(string phone)
    {
        // Non-digits are dropped first, so spaces, dashes and a leading "+" vanish; a null phone
        // yields an empty string.
        var digits = new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());
        // A "00" prefix is the international dialling form: "00213661…" becomes "213661…".
        if (digits.StartsWith("00"))
        {
            return digits[2..];
        }
        // A single leading zero is read as a national number and given the 213 country code:
        // "0661…" becomes "213661…". A lone "0" is left as is.
        if (digits.StartsWith('0') && digits.Length > 1)
        {
            return "213" + digits[1..];
        }
        return digits;
    }

    public static string WhatsAppLink(string phone, string text)
        => "https://wa.me/" + NormalizePhone(phone) + "?text=" + Uri.EscapeDataString(text);

    /// <summary>
    /// NormalizePhone never returns a "+", so one is added here; wa.me takes the bare digits.
    /// </summary>
    public static string SmsLink(string phone, string text)
        => "sms:+" + NormalizePhone(phone) + "?body=" + Uri.EscapeDataString(text);

    /// <summary>
    /// Builds the reminder text : one line per overdue instalment, then the total.
    /// </summary>
    public static string Compose(string clientName, IReadOnlyList<OverdueInstalmentDto> overdue, string companyName)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Bonjour {clientName},");
        sb.AppendLine();
        sb.AppendLine("Sauf erreur de notre part, les échéances suivantes restent impayées :");

        // Lines are listed oldest due date first, whatever order the caller passed.
        foreach (var item in overdue.OrderBy(o => o.DueDate))
        {
            sb.AppendLine(
                $"- {item.PropertyKind} {item.PropertyName} : "
                + $"{item.Amount.ToString("N2", Money)} DA "
                + $"(échéance du {item.DueDate:dd/MM/yyyy})");
        }

        sb.AppendLine();
        // The total sums every overdue item; with an empty list it reads 0,00 and no lines are
        // listed.
        sb.AppendLine($"Total : {overdue.Sum(o => o.Amount).ToString("N2", Money)} DA.");
        sb.AppendLine();
        sb.Append("Merci de bien vouloir régulariser votre situation.");

        // The signature line is added only when a company name is given.
        if (!string.IsNullOrWhiteSpace(companyName))
        {
            sb.AppendLine();
            sb.Append(companyName);
        }

        return sb.ToString();
    }
}
