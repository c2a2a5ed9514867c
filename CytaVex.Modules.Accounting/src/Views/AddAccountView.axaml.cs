/*
 * Code-behind for the side panel whose data context is an AddAccountViewModel; the constructor
 * only calls InitializeComponent.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>The side panel of <see cref="AddAccountViewModel"/>.</summary>
public partial class AddAccountView : ReactiveUserControl<AddAccountViewModel>
{
    public AddAccountView()
    {
        InitializeComponent();
    }
}
