using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Hr;

namespace CytaVex.Modules.Hr.ViewModels;

/// <summary>Statut employeur optionnel, avec son libelle.</summary>
public sealed record EmployeeStatusOption(EmployeeStatus? Value, string Label);

/// <summary>Ligne d'un salarie pour la liste.</summary>
public sealed class EmployeeRow
{
    /// <summary>
    /// Values are computed once and are read-only, so a changed DTO needs a new row.
    /// </summary>
    public EmployeeRow(EmployeeDto dto)
    {
        Dto = dto;
        FullName = dto.FullName;
        Number = dto.Number;
        Position = dto.Position;
        HasPosition = !string.IsNullOrEmpty(dto.Position);
        // Resource keys are built from enum names, such as EmployeeContract plus the kind, so a
        // new enum member needs a matching key.
        ContractLabel = LanguageLocalizer.Instance[$"EmployeeContract{dto.ContractKind}"];
        StatusLabel = LanguageLocalizer.Instance[$"EmployeeStatus{dto.Status}"];
        // Unlisted statuses fall back to gray. Both chip keys come from one accent, so the
        // background and text colours stay paired.
        var accent = dto.Status switch
        {
            EmployeeStatus.Active => "GreenBrush",
            EmployeeStatus.Suspended => "BlueBrush",
            EmployeeStatus.Departed => "GoldBrush",
            _ => "GrayBrush",
        };
        StatusBgKey = ChipPalette.Soft(accent);
        StatusFgKey = ChipPalette.Strong(accent);
        IsContractEndingSoon = dto.IsContractEndingSoon;
        // With no end date this is an empty string, unlike the salary's dash.
        ContractEndText = dto.ContractEndAt is { } ended
            ? string.Format(LanguageLocalizer.Instance["EmployeeCddEndsFormat"],
                FrenchTypography.ShortDate(ended))
            : string.Empty;
        SalaryText = dto.MonthlySalary is { } monthly ? Money.Format(monthly) : "—";
    }

    public EmployeeDto Dto { get; }

    public string FullName { get; }
    public string Number { get; }
    public string Position { get; }
    public bool HasPosition { get; }
    public string ContractLabel { get; }
    public string StatusLabel { get; }
    public string StatusBgKey { get; }
    public string StatusFgKey { get; }
    /// <summary>Avertissement : fin de CDD proche.</summary>
    public bool IsContractEndingSoon { get; }
    public string ContractEndText { get; }
    public string SalaryText { get; }
}
