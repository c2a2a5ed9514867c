/*
 * Code-behind for the side panel whose data context is an AddEditLoanViewModel; its constructor
 * does nothing besides calling InitializeComponent.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views.Treasury;

/// <summary>The side panel of <see cref="AddEditLoanViewModel"/>.</summary>
public partial class AddEditLoanView : ReactiveUserControl<AddEditLoanViewModel>
{
    public AddEditLoanView()
    {
        InitializeComponent();
    }
}
