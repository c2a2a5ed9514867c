using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages;

/// <summary>
/// Backs the locals and parkings page. Locals are created one at a time; Parkings is sized from the
/// ParkingsCount field.
/// </summary>
public class AddEditProjectLocalAndParkingViewModel : ViewModelBase
{
    private AddEditProjectViewModel _parentVm;
    /// <summary>
    /// True while sizes are being copied, so a nested call during the copy returns at once.
    /// </summary>
    private bool _isPopulatingSize;

    [Reactive] public ObservableCollection<LocalModel> Locals { get; set; }
    [Reactive] public int SelectedLocalIndex { get; set; }

    [Reactive] public ObservableCollection<ParkingModel> Parkings { get; set; } = null!;
    [Reactive] public int? ParkingsCount { get; set; }
    [Reactive] public int SelectedParkingIndex { get; set; }

    public AddEditProjectLocalAndParkingViewModel(AddEditProjectViewModel parentVm)
    {
        _parentVm = parentVm;
        Locals = new ObservableCollection<LocalModel>();
        Parkings = new ObservableCollection<ParkingModel>();

        // A new project starts with local "1" of size 100.
        if (!_parentVm.IsEditMode)
            Locals.Add(new LocalModel(this, "1", 100));
        else
            SetValuesForEdit();

        // Driving Parkings from the ParkingsCount number field: add/remove
        // trailing entries to match the requested count.
        this.WhenAnyValue(x => x.ParkingsCount)
            .Subscribe(_ => MatchParkingsToCount());
    }

    private void SetValuesForEdit()
    {
        var premises = _parentVm.ProjectDto.Premises;
        // Only premises that are GetPremiseDto are loaded; any other entries are skipped.
        if (_parentVm.ProjectDto.Premises is not null)
        {
            foreach (var premise in premises.OfType<CytaVex.Projects.Premises.Dtos.GetPremiseDto>())
            {
                var model = new LocalModel(this, premise.Name, premise.Size) { Id = premise.Id };
                model.Status = premise.Status;
                Locals.Add(model);
            }
        }

        foreach (var parking in _parentVm.ProjectDto.Parkings ?? [])
        {
            Parkings.Add(new ParkingModel(this, parking.Name) { Id = parking.Id, Status = parking.Status });
        }

        // Set after loading so the parkings list and count match before the count subscription is
        // made.
        ParkingsCount = Parkings.Count;
    }

    public ReactiveCommand<Unit, Unit> AddLocalCommand => ReactiveCommand.Create(() =>
    {
        var name = "1";
        double size = 100;

        // With AutoFill on, the new local takes the size of the last one.
        if (_parentVm.IsAutoFillEnabled)
            size = Locals.LastOrDefault()?.Size ?? 100;

        // Continue numbering from the last local whose name is a number.
        for (int i = Locals.Count - 1; i >= 0; i--)
        {
            // Non-numeric names are skipped. E.g. "1", "2", "Shop" gives "3"; with no numeric name
            // the local is named "1".
            if (int.TryParse(Locals[i].Name, out var number))
            {
                name = (number + 1).ToString();
                break;
            }
        }

        Locals.Add(new LocalModel(this, name, size));
        SelectedLocalIndex = Locals.Count - 1;
    });

    public async Task RemoveLocal(LocalModel local)
    {
        if (local.Status is Status.Sold or Status.Reserved)
        {
            var alert = new AlertWindowViewModel(LanguageLocalizer.Instance["YouCannotDeleteSoldOrReservedLocalPleaseCancelItInOrderToDeleteIt"]);

            var lifetime = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (lifetime is null)
                return;

            var alertWindow = new AlertWindow
            {
                DataContext = alert
            };

            await alertWindow.ShowDialog(lifetime.MainWindow!);
            return;
        }

        _parentVm.ShowConfirmStatusChangeHelper(() =>
        {
            // Only adjust the selected local index IF the deleted local is the same one we are currently in view.
            if (SelectedLocalIndex == Locals.IndexOf(local))
                SelectedLocalIndex = (Locals.IndexOf(local) - 1) >= 0 ? (Locals.IndexOf(local) - 1) : 0;

            RemoveAndAdjustLocalNamingAndIndex(local);

            return Task.CompletedTask;
        }, null, "AreYouSureYouWantToDeleteTheLocal");
    }

    /// <summary>
    /// This method is all about removing an unwanted local (determined on the previous method call) and updating all
    /// positions of those Locals after this one.
    /// </summary>
    private void RemoveAndAdjustLocalNamingAndIndex(LocalModel local)
    {
        string? previousName = local.Name;

        // Shift every LOCAL that follows this one (after deletion) down one spot
        // (Ex: 1,2,3,4,5,6 -> removing 4 makes 5 -> 4, 6 -> 5).
        for (int i = Locals.IndexOf(local) + 1; i < Locals.Count; i++)
        {
            (Locals[i].Name, previousName) = (previousName, Locals[i].Name);
        }

        Locals.Remove(local);
    }

    /// <summary>
    /// When AutoFill is on (both edit & create), the size just entered is copied
    /// to every other local — regardless of mode.
    /// </summary>
    public void PopulateSizeToOtherLocals(LocalModel local)
    {
        if (!_parentVm.IsAutoFillEnabled)
            return;

        // Stops the copy from starting again while it is already running.
        if (_isPopulatingSize)
            return;

        _isPopulatingSize = true;
        var size = local.Size;
        foreach (var other in Locals)
        {
            if (!ReferenceEquals(other, local))
                other.Size = size;
        }
        _isPopulatingSize = false;
    }

    /// <summary>
    /// Renames a local via the project's shared rename overlay.
    /// </summary>
    public void RenameLocal(LocalModel local)
    {
        _parentVm.OpenRenameUnit("RenameLocal", local.Name, renamed => local.Name = renamed);
    }

    /// <summary>
    /// Renames a parking spot via the project's shared rename overlay.
    /// </summary>
    public void RenameParking(ParkingModel parking)
    {
        _parentVm.OpenRenameUnit("RenameParking", parking.Name, renamed => parking.Name = renamed);
    }

    /// <summary>
    /// Keeps the Parkings list in step with the requested ParkingsCount: appends
    /// or removes trailing entries. Names are auto-generated (user can rename
    /// each entry), continuing the highest existing numeric name.
    /// </summary>
    private void MatchParkingsToCount()
    {
        // A null or negative count is treated as 0.
        var target = Math.Max(ParkingsCount ?? 0, 0);

        // Only trailing entries are removed; earlier parkings keep their names and ids.
        while (Parkings.Count > target)
        {
            // A sold or reserved parking is kept; the count is set back to the parkings that remain.
            if (Parkings[Parkings.Count - 1].Status is Status.Sold or Status.Reserved)
            {
                ParkingsCount = Parkings.Count;
                break;
            }
            Parkings.RemoveAt(Parkings.Count - 1);
        }

        while (Parkings.Count < target)
            Parkings.Add(new ParkingModel(this, NextParkingName()));

        // Keeps the selection inside the list; with no parkings it falls back to 0.
        if (SelectedParkingIndex >= Parkings.Count)
            SelectedParkingIndex = Math.Max(Parkings.Count - 1, 0);
    }

    private string NextParkingName()
    {
        var highest = Parkings.Select(parking => int.TryParse(parking.Name, out var n) ? n : 0).DefaultIfEmpty(0).Max();
        // Counting entries as well avoids reusing a number. E.g. "1", "2", "P": highest is 2,
        // count is 3, so the name is "4".
        return $"{Math.Max(highest, Parkings.Count) + 1}";
    }
}
