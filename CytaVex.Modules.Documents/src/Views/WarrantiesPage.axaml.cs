/*
 * Code-behind for a ReactiveUI view typed to WarrantiesViewModel, whose controls come entirely
 * from its XAML.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using global::CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Modules.Documents.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Documents.Views;

public partial class WarrantiesPage : ReactiveUserControl<WarrantiesViewModel>
{
    public WarrantiesPage()
    {
        // Named XAML controls exist only after this call.
        InitializeComponent();
    }
}
