/*
 * Read-only row wrapper for a follow-up in the due list; it turns the DTO's fields into display
 * strings.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public sealed class FollowUpRow
{
    public FollowUpRow(FollowUpDto dto)
    {
        Dto = dto;
    }

    public FollowUpDto Dto { get; }

    public string PartyName => Dto.PartyName;

    public string Note => Dto.Note;

    public bool IsOverdue => Dto.IsOverdue;

    /// <summary>
    /// Day and short month without the year, in the localizer's culture.
    /// </summary>
    public string DueText => Dto.DueDate.ToString("dd MMM", LanguageLocalizer.Instance.Culture);

    /// <summary>
    /// Status is stored as a number and cast to the supplier or client status enum by party type;
    /// the enum name is then the localization key.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[Dto.PartyType == PartyType.Supplier
        ? ((SupplierStatus)Dto.Status).ToString()
        : ((ClientStatus)Dto.Status).ToString()];

    public string PartyLabel => LanguageLocalizer.Instance[
        Dto.PartyType == PartyType.Supplier ? "Supplier" : "Client"];
}
