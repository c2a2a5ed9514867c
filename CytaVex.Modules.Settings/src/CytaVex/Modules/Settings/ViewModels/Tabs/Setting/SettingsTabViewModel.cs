using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Setting;

/// <summary>
/// "Settings → Apartment setting" tab: three lists the operator curates (Facade, Mode, Type).
///
/// <para>
/// Three lists off one shape: the concrete <see cref="ApartmentSettingKind"/> and its
/// delegates are the only per-table code. Selecting a tab swaps which list the add
/// action targets; edit and delete act on the row's own list.
/// </para>
/// </summary>
public class SettingsTabViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// Holds one kind per EnumAppartmentSetting value. Kind() relies on this and throws when a
    /// row's Type has no match.
    /// </summary>
    private readonly IReadOnlyList<ApartmentSettingKind> _kinds;
    private readonly IUserAppService _userAppService;

    public SettingsTabViewModel(IApartmentFacadeAppService apartmentFacadeAppService,
        IModeAppService modeAppService, IApartmentTypeAppService apartmentTypeAppService,
        IUserAppService userAppService)
    {
        // Keys come from nameof, so SelectedKind can always parse them back into the enum.
        TabStrip = new TabLayoutSet("ApartmentSettingsSheet", [
            new TabOption("Facade", nameof(EnumAppartmentSetting.ApartmentFacades), true),
            new TabOption("Mode", nameof(EnumAppartmentSetting.ApartmentModes), false),
            new TabOption("Type", nameof(EnumAppartmentSetting.ApartmentTypes), false)]);

        // Starts empty so HasError begins false.
        ErrorMessage = string.Empty;
        _userAppService = userAppService;
        _kinds = ApartmentSettingKind.All(apartmentFacadeAppService, modeAppService, apartmentTypeAppService);

        ShowSettingDeleteDialog = new Interaction<ConfirmationViewModel, ConfirmationViewModel>();
        DeleteSettingCommand = ReactiveCommand.CreateFromTask<GetAppartmentSettingShortDto>(DeleteAsync);
        AddUnitCommand = ReactiveCommand.CreateFromTask(AddAsync);
        EditUnitCommand = ReactiveCommand.CreateFromTask<GetAppartmentSettingShortDto>(EditAsync);

        BeginLoading();
    }

    protected override Task OnLoadAsync() => RefreshAllAsync();

    /// <summary>
    /// Public reload hook: refreshes every list.
    /// </summary>
    public Task ReloadAsync() => RefreshAllAsync();

    // ---- the lists the View binds ----

    public ObservableCollection<GetAppartmentSettingShortDto> FacadeSettingList => Kind(EnumAppartmentSetting.ApartmentFacades).Rows;
    /// <summary>
    /// These are recomputed on every read. The view only re-reads them when RaiseLists fires.
    /// </summary>
    public ObservableCollection<GetAppartmentSettingShortDto> TypeSettingList => Kind(EnumAppartmentSetting.ApartmentTypes).Rows;
    public ObservableCollection<GetAppartmentSettingShortDto> ModeSettingList => Kind(EnumAppartmentSetting.ApartmentModes).Rows;

    /// <summary>
    /// Tab picker; its selection is the list the add action targets.
    /// </summary>
    public TabLayoutSet TabStrip { get; }

    [Reactive] public string ErrorMessage { get; set; }

    /// <summary>
    /// This is computed rather than reactive. Set ErrorMessage through Report, which raises this
    /// change as well.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// The delete confirmation handshake: the operator's click raises this with a view
    /// model whose Yes-callback performs the actual delete, so nothing destructive runs
    /// before the dialog is confirmed.
    /// </summary>
    public Interaction<ConfirmationViewModel, ConfirmationViewModel> ShowSettingDeleteDialog { get; }

    public ReactiveCommand<GetAppartmentSettingShortDto, Unit> DeleteSettingCommand { get; }

    public ReactiveCommand<Unit, Unit> AddUnitCommand { get; }

    public ReactiveCommand<GetAppartmentSettingShortDto, Unit> EditUnitCommand { get; }

    private ApartmentSettingKind Kind(EnumAppartmentSetting type) =>
        _kinds.First(kind => kind.Type == type);

    /// <summary>
    /// Null when the key does not parse or no kind matches; AddAsync then does nothing.
    /// </summary>
    private ApartmentSettingKind SelectedKind =>
        Enum.TryParse<EnumAppartmentSetting>(TabStrip.SelectedKey, out var type)
            ? _kinds.FirstOrDefault(kind => kind.Type == type)
            : null;

    private async Task RefreshAllAsync()
    {
        // The lists refresh one after another with no catch. A failure stops the remaining
        // refreshes and skips RaiseLists.
        foreach (var kind in _kinds)
            await kind.RefreshAsync();
        RaiseLists();
    }

    private void RaiseLists()
    {
        this.RaisePropertyChanged(nameof(FacadeSettingList));
        this.RaisePropertyChanged(nameof(TypeSettingList));
        this.RaisePropertyChanged(nameof(ModeSettingList));
    }

    private void Report(string message)
    {
        ErrorMessage = message;
        this.RaisePropertyChanged(nameof(HasError));
    }

    // ---- commands ----

    private async Task AddAsync()
    {
        // Add targets the selected tab, while edit and delete use the row's own Type.
        var kind = SelectedKind;
        if (kind == null) return;

        var entered = await AskAsync(kind.AddTitleKey, null);
        if (entered == null) return; // operator cancelled the editor

        // Type comes from the kind so the new row lands in that list. CreationTime is local time.
        await RunAsync(kind, () => kind.SaveAsync(new GetAppartmentSettingShortDto
        {
            Type = kind.Type,
            CreationTime = DateTime.Now,
            Name = entered.Name,
            Description = entered.Description
        }), $"Create {kind.Type}");
    }

    private async Task EditAsync(GetAppartmentSettingShortDto row)
    {
        if (row == null) return;
        var kind = Kind(row.Type);

        var entered = await AskAsync(kind.EditTitleKey, row);
        if (entered == null) return;

        // copy the form back onto the row; its other fields stay untouched
        row.Name = entered.Name;
        row.Description = entered.Description;

        // Refresh runs only on success, so after a failed save the row still shows the edited
        // text.
        await RunAsync(kind, () => kind.SaveAsync(row), $"Edit {kind.Type}");
    }

    private async Task DeleteAsync(GetAppartmentSettingShortDto row)
    {
        // A row without an Id cannot be deleted. The pattern also captures the id for the
        // callback.
        if (row?.Id is not { } id) return;
        var kind = Kind(row.Type);

        // The delete runs only inside the confirmation's Yes callback.
        await ShowSettingDeleteDialog.Handle(new ConfirmationViewModel(
            () => RunAsync(kind, () => kind.DeleteAsync(id), $"Delete {kind.Type}"),
            LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
            ConfirmationNature.Destructive));
    }

    // ---- dialogs & services ----

    /// <summary>
    /// The add/edit form hosted as a sliding content; pass the setting to edit, or null
    /// for the blank add form.
    /// </summary>
    private static async Task<AddEditUnitViewModel> AskAsync(string titleKey,
        GetAppartmentSettingShortDto existing) =>
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditUnitViewModel>(
            existing == null ? new AddEditUnitViewModel(titleKey) : new AddEditUnitViewModel(titleKey, existing),
            false, false, true, true);

    /// <summary>
    /// Runs one service call with the shared busy → error → refresh → audit envelope.
    /// </summary>
    private async Task RunAsync(ApartmentSettingKind kind, Func<Task> write, string auditAction)
    {
        // Clears the previous error before each attempt.
        Report(string.Empty);
        Loaded(false);
        // Paired with the finally block, so the busy flag is cleared even when the call throws.
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        try
        {
            await write();
            await kind.RefreshAsync();
            RaiseLists();
            // The audit entry is written only after both the write and the refresh succeed. If the
            // audit fails, an error is shown even though the write already happened.
            await _userAppService.SaveAuditLogs(auditAction, kind.AuditService);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "{Action} failed", auditAction);
            // A blank exception message falls back to the localized generic text.
            Report(string.IsNullOrWhiteSpace(ex.Message) ? LanguageLocalizer.Instance["UnexpectedError"] : ex.Message);
        }
        finally
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            Loaded(true);
        }
    }
}
