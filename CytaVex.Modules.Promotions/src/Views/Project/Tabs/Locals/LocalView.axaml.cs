/*
 * Avalonia user control typed to LocalViewModel, whose constructor loads its paired AXAML layout.
 */
namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Locals;

using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using ReactiveUI;

/// <summary>
/// View code-behind for LocalView.
/// </summary>
public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
    public LocalView()
    {
        // Builds the controls declared in the AXAML markup.
        this.InitializeComponent();
    }
}
