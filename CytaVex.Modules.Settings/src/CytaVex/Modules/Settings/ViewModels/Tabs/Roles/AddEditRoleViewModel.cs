/*
 * Creates or edits one role through IRoleAppService. The text fields are filled from the given
 * role at construction, but the permissions matrix exists only once OnLoadAsync has fetched every
 * permission name and, when editing, the role's granted ones. Ticks change through the matrix
 * rows, the select and clear commands or a chosen template, and each path refreshes ActiveCount.
 * SaveAsync checks the names, then updates the passed RoleDto or creates a new role, and closes
 * the panel on success.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Roles;

/// <summary>
/// The role editor: name, display name, description, a starting template and the permissions
/// matrix. The panel closes with the saved role, or with nothing when cancelled.
/// </summary>
public class AddEditRoleViewModel : LazyLoadedViewModelBase
{
    private readonly IRoleAppService _roles;
    private readonly RoleDto? _role;

    public AddEditRoleViewModel(IRoleAppService roles, RoleDto? role = null)
    {
        _roles = roles;
        _role = role;
        // A role passed in means editing; IsEditing also hides the template picker through
        // CanPickTemplate.
        IsEditing = role is not null;
        RoleName = role?.Name;
        DisplayName = role?.DisplayName;
        Description = role?.Description;

        SaveCommand = ReactiveCommand.CreateFromTask(async () => { await SaveAsync(); });
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditRoleViewModel>(null));
        // Only the rows the current filter shows are ticked, and SetAll ticks only the rights each
        // row declares.
        SelectAllCommand = ReactiveCommand.Create(() => { foreach (var row in Permissions.Visible) row.SetAll(true); RaiseCount(); });
        ClearAllCommand = ReactiveCommand.Create(() => { foreach (var row in Permissions.Visible) row.SetAll(false); RaiseCount(); });
        FilterPermissionsCommand = ReactiveCommand.Create(() => Permissions.Apply());
        ResetPermissionsFilterCommand = ReactiveCommand.Create(() =>
        {
            Permissions.SelectedModule = null;
            Permissions.Search = null;
            Permissions.Apply();
        });

        // A template replaces the ticks with its own set; it is offered for a new role only.
        this.WhenAnyValue(x => x.SelectedTemplate)
            .Subscribe(template =>
            {
                // WhenAnyValue emits the current value, null, on subscribing, and a template
                // chosen before the matrix is loaded is ignored.
                if (template is null || Permissions is null) return;
                // Load sets every right of every row, so rights not in the template are cleared,
                // including rows hidden by the filter.
                Permissions.Load(template.Permissions);
                RaiseCount();
            });
        BeginLoading();
    }

    public bool IsEditing { get; }
    public bool CanPickTemplate => !IsEditing;
    public IReadOnlyList<RoleTemplate> Templates => RoleTemplates.All;

    [Reactive] public RoleTemplate? SelectedTemplate { get; set; }
    [Reactive] public string? RoleName { get; set; }
    [Reactive] public string? DisplayName { get; set; }
    [Reactive] public string? Description { get; set; }
    [Reactive] public PermissionMatrix Permissions { get; private set; }

    /// <summary>
    /// Counts granted names, so a tick on a right the resource does not declare is not counted;
    /// before loading it is 0.
    /// </summary>
    public int ActiveCount => Permissions?.Granted().Count ?? 0;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectAllCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearAllCommand { get; }
    public ReactiveCommand<Unit, Unit> FilterPermissionsCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetPermissionsFilterCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        var all = await _roles.GetAllPermissions();
        var matrix = new PermissionMatrix(all.Items.Select(p => p.Name));
        if (_role is not null)
            matrix.Load((await _roles.GetAllPermissionsByRoleIdAsync(_role.Id)).Select(p => p.Name));
        foreach (var row in matrix.Rows)
            row.Changed.Subscribe(_ => RaiseCount());
        // Assigned only after the granted rights are loaded, so the template subscription and
        // ActiveCount see the filled matrix.
        Permissions = matrix;
        RaiseCount();
        Loaded(true);
    }

    private void RaiseCount() => this.RaisePropertyChanged(nameof(ActiveCount));

    /// <summary>A role needs a name and a display name; the panel closes only once saved.</summary>
    public async Task<RoleDto?> SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(RoleName) || string.IsNullOrWhiteSpace(DisplayName))
        {
            DisplayError(LanguageLocalizer.Instance["RoleNameRequired"]);
            return null;
        }

        try
        {
            var granted = Permissions?.Granted() ?? [];
            RoleDto saved;
            if (IsEditing)
            {
                // The passed DTO itself is changed, with the trimmed names, before the update
                // call.
                _role!.Name = RoleName.Trim();
                _role.DisplayName = DisplayName.Trim();
                _role.Description = Description;
                _role.GrantedPermissions = granted;
                saved = await _roles.UpdateAsync(_role);
            }
            else
            {
                saved = await _roles.CreateAsync(new CreateRoleDto
                {
                    Name = RoleName.Trim(),
                    DisplayName = DisplayName.Trim(),
                    Description = Description,
                    GrantedPermissions = granted
                });
            }
            // Closing with this instance gives the caller a non-null result. CloseCommand closes
            // with null, which RolesTabViewModel.EditAsync treats as cancelled and does not
            // reload.
            SlidingContentService.Instance.CloseSlidingContent(this);
            return saved;
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
            return null;
        }
    }
}
