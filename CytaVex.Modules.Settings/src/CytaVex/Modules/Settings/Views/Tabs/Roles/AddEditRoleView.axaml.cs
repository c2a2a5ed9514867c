namespace CytaVex.Modules.Settings.Views.Tabs.Roles;

/// <summary>
/// Editor for creating and editing a role — name, description, template, and the full permissions matrix.
/// </summary>
public partial class AddEditRoleView : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Modules.Settings.ViewModels.Tabs.Roles.AddEditRoleViewModel>
{
    public AddEditRoleView()
    {
        // Loads the markup, whose uncompiled bindings surface misspelled paths only at runtime.
        this.InitializeComponent();
    }
}
