/*
 * Avalonia view whose ReactiveUI base types its ViewModel as EmployeeDetailViewModel.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Hr.ViewModels;

namespace CytaVex.Modules.Hr.Views;

public partial class EmployeeDetailView : ReactiveUserControl<EmployeeDetailViewModel>
{
    /// <summary>
    /// Loads the control's AXAML markup so its layout exists.
    /// </summary>
    public EmployeeDetailView() => InitializeComponent();
}
