/*
 * Lists the company's roles and opens AddEditRoleViewModel in the sliding panel to add or edit
 * one. The list is rebuilt from the service after any save or deletion that went through, and a
 * role still in use is refused before any confirmation is asked.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Roles;

/// <summary>A role as the list shows it; the static roles the program seeds cannot be edited.</summary>
public sealed class RoleRowViewModel
{
    public RoleRowViewModel(RoleDto role) => Role = role;
    public RoleDto Role { get; }
    /// <summary>
    /// A blank display name falls back to the role's Name.
    /// </summary>
    public string Name => string.IsNullOrWhiteSpace(Role.DisplayName) ? Role.Name : Role.DisplayName;
    public bool IsDefault => Role.IsStatic;
}

/// <summary>The company's roles: list, add and edit in the role editor, delete an unused one.</summary>
public class RolesTabViewModel : LazyLoadedViewModelBase
{
    private readonly IRoleAppService _roles;

    public RolesTabViewModel(IRoleAppService roles)
    {
        _roles = roles;
        AddRoleCommand = ReactiveCommand.CreateFromTask(() => EditAsync(null));
        EditRoleCommand = ReactiveCommand.CreateFromTask<RoleRowViewModel>(row => EditAsync(row.Role));
        DeleteRoleCommand = ReactiveCommand.CreateFromTask<RoleRowViewModel>(DeleteAsync);
        BeginLoading();
    }

    [Reactive] public ObservableCollection<RoleRowViewModel> Roles { get; set; } = [];

    public ReactiveCommand<Unit, Unit> AddRoleCommand { get; }
    public ReactiveCommand<RoleRowViewModel, Unit> EditRoleCommand { get; }
    public ReactiveCommand<RoleRowViewModel, Unit> DeleteRoleCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        // A load error from an earlier attempt is cleared first. A new error is shown as a
        // localized message key, and loading still ends with Loaded(true).
        ClearLoadError();
        try
        {
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        Loaded(true);
    }

    /// <summary>
    /// Replaces the whole collection rather than editing it in place.
    /// </summary>
    public async Task ReloadAsync() =>
        Roles = new ObservableCollection<RoleRowViewModel>((await _roles.GetAllRolesWithBasicDetails()).Select(role => new RoleRowViewModel(role)));

    private async Task EditAsync(RoleDto? role)
    {
        // The editor is created with the role as constructor argument when editing, and without
        // one when adding.
        var editor = role is null
            ? ApplicationServiceProvider.CreateInstance<AddEditRoleViewModel>()
            : ApplicationServiceProvider.CreateInstance<AddEditRoleViewModel>(role);
        // A null result means the editor closed without saving, so the list is left as it is.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(editor!) != null)
            await ReloadAsync();
    }

    /// <summary>A role still held by a user is not deleted; the reason is shown instead.</summary>
    private async Task DeleteAsync(RoleRowViewModel row)
    {
        // The usage check comes first, so the confirmation is never shown for a role in use.
        if (await _roles.IsRoleBeingUsedAnywhere(row.Role.Id))
        {
            await ShowAlertAsync(LanguageLocalizer.Instance["RoleInUseCannotDelete"]);
            return;
        }

        // The delete call is handed over as an action, and the list reloads only when AskAsync
        // returns true.
        if (await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["RoleDeleteConfirmFormat"], row.Name),
                () => _roles.DeleteAsync(row.Role.Id)))
        {
            await ReloadAsync();
        }
    }
}
