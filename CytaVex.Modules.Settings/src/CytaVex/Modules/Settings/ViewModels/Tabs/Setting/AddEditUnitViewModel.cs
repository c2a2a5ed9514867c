/*
 * Backs the add/edit form for one apartment setting, shown in a sliding panel. The form is
 * prefilled from an optional row and holds a title, a name and a description. Saving checks that
 * the name and the description are not empty, then closes the panel and hands back this instance,
 * so the opener can read the entered values. Closing hands back null instead, which the opener
 * treats as a cancel.
 */
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using ReactiveUI;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Setting;

/// <summary>
/// The "Add or edit setting" form hosted in a sliding content.
/// </summary>
public class AddEditUnitViewModel : ViewModelBase
{
    public AddEditUnitViewModel(string unitTitle, GetAppartmentSettingShortDto dto = null)
    {
        UnitTitle = unitTitle;
        // A null row gives empty strings, so the add form starts blank and saving it fails the
        // name check.
        Name = dto?.Name ?? "";
        Description = dto?.Description ?? "";
    }

    [Reactive]
    public string UnitTitle { get; set; }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public string Description { get; set; }

    public ReactiveCommand<Unit, Unit> SaveCommand =>
        ReactiveCommand.CreateFromTask(
            async () =>
            {
                // Only null or empty text fails this check, so whitespace-only text passes. Each
                // failed check shows its error and returns, which leaves the panel open for
                // correction.
                if (string.IsNullOrEmpty(Name))
                {
                    DisplayError("Name is required", 2);
                    return;
                }

                if (string.IsNullOrEmpty(Description))
                {
                    DisplayError("Description is required", 2);
                    return;
                }

                // Passing this returns the filled form to the awaiting caller.
                SlidingContentService.Instance.CloseSlidingContent<AddEditUnitViewModel>(this);
            });

    public ReactiveCommand<Unit, Unit> CloseCommand =>
        ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditUnitViewModel>(null));
}
