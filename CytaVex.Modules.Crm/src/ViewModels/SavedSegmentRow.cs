using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>One row of the saved-audiences list — the audience and its name. Product-generated
/// audiences carry a badge, so they stand out from the user's own ones.</summary>
public sealed class SavedSegmentRow : ReactiveObject
{
    public SavedSegmentRow(ClientSegmentDto dto)
    {
        Dto = dto;
    }

    /// <summary>
    /// Dto is fixed for the row's life, so Name and IsDelivered read it directly and raise no
    /// change notifications, unlike IsCurrent.
    /// </summary>
    public ClientSegmentDto Dto { get; }

    /// <summary>The audience's name.</summary>
    public string Name => Dto.Name;

    /// <summary>Whether the audience is one of the product-generated ones — drives its badge in the
    /// list.</summary>
    public bool IsDelivered => Dto.PresetKey != null;

    /// <summary>Whether this saved audience is the one just applied to the grid — highlighted in the
    /// list, so the open selection stays visible.</summary>
    [Reactive] public bool IsCurrent { get; set; }
}
