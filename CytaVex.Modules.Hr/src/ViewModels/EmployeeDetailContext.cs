/*
 * Turns HR data into read-only display rows for an employee's detail view: pay rates, documents
 * and leaves. Each row formats its values once, in its constructor, using the French date and
 * money helpers and the localizer. The rows hold no later updates. EmployeeDetailContext carries
 * only the id of the employee being shown.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Files;
using CytaVex.Hr;
using System;
using File = CytaVex.Files.File;

namespace CytaVex.Modules.Hr.ViewModels
{
    /// <summary>
    /// Identifies the employee whose detail is opened.
    /// </summary>
    public sealed record EmployeeDetailContext(Guid EmployeeId);

    public sealed class EmployeeRateRow
    {
        public EmployeeRateRow(EmployeeRateDto dto)
        {
            FromText = CytaVex.Formatting.FrenchTypography.ShortDate(dto.EffectiveFrom);
            SalaryText = Money.Format(dto.MonthlySalary);
            DailyText = Money.Format(dto.DailyCost);
        }

        public string FromText { get; }
        public string SalaryText { get; }
        public string DailyText { get; }
    }

    public sealed class EmployeeFileRow
    {
        /// <summary>
        /// A document of the employee record: its type, and its expiry when it has one (30 days
        /// ahead counts as soon).
        /// </summary>
        public EmployeeFileRow(File file)
        {
            File = file;
            // Falls back to the stored file name when the document has no display name.
            Name = string.IsNullOrEmpty(file.Name) ? file.FileName : file.Name;
            TypeLabel = file.DocumentType ?? string.Empty;
            // A type made only of whitespace still fills TypeLabel, but HasType is false, so the
            // label is treated as absent.
            HasType = !string.IsNullOrWhiteSpace(file.DocumentType);
            HasExpiry = file.ExpiryDate.HasValue;
            ExpiryText = CytaVex.Formatting.FrenchTypography.ShortDate(file.ExpiryDate);
            // Past dates also count as soon: an expiry of yesterday is before today plus 30 days,
            // so the flag is true.
            IsExpiringSoon = file.ExpiryDate is { } expiry && expiry.Date <= DateTime.Today.AddDays(30);
        }

        public File File { get; }
        public string Name { get; }
        public string TypeLabel { get; }
        public bool HasType { get; }
        public string ExpiryText { get; }
        public bool HasExpiry { get; }
        public bool IsExpiringSoon { get; }
    }

    public sealed class EmployeeLeaveRow
    {
        public EmployeeLeaveRow(LeaveDto dto)
        {
            PeriodText = CytaVex.Formatting.FrenchTypography.ShortDate(dto.From) + " → " + CytaVex.Formatting.FrenchTypography.ShortDate(dto.To);
            TypeName = dto.TypeName;
            // Shows at most one decimal, using the current culture: 2.5 stays 2.5, and 3 shows as
            // "3".
            DaysText = dto.Days.ToString("0.#");
            // The key is built from the enum name, so Approved looks up "LeaveStatusApproved".
            StatusLabel = LanguageLocalizer.Instance[$"LeaveStatus{dto.Status}"];
            // The start must be strictly after today. A leave starting today is not upcoming.
            IsUpcoming = dto.From.Date > DateTime.Today && dto.Status == LeaveStatus.Approved;
        }

        public string PeriodText { get; }
        public string TypeName { get; }
        public string DaysText { get; }
        public string StatusLabel { get; }

        /// <summary>
        /// An approved leave that has not started yet.
        /// </summary>
        public bool IsUpcoming { get; }
    }
}
