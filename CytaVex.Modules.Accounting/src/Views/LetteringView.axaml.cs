/*
 * Code-behind for the side panel whose data context is a LetteringViewModel; its constructor does
 * nothing besides calling InitializeComponent.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>The side panel of <see cref="LetteringViewModel"/>.</summary>
public partial class LetteringView : ReactiveUserControl<LetteringViewModel>
{
    public LetteringView()
    {
        InitializeComponent();
    }
}
