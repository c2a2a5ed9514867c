/*
 * Avalonia view for adding or editing an employee, typed to its ReactiveUI view model.
 */
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Hr.Views;

/// <summary>Code-behind de <c>AddEditEmployeeView.axaml</c>.</summary>
public partial class AddEditEmployeeView : ReactiveUserControl<CytaVex.Modules.Hr.ViewModels.AddEditEmployeeViewModel>
{
    /// <summary>
    /// Loads the layout and controls defined in the paired XAML.
    /// </summary>
    public AddEditEmployeeView() => InitializeComponent();
}
