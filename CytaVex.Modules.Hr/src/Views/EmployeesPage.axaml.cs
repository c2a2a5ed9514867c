/*
 * Code-behind of the employees list page; it only builds the declared control tree for its view
 * model.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Hr.ViewModels;

namespace CytaVex.Modules.Hr.Views;

/// <summary>The employees list page.</summary>
public partial class EmployeesPage : ReactiveUserControl<EmployeesViewModel>
{
    public EmployeesPage()
    {
        InitializeComponent();
    }
}
