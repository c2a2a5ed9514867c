/*
 * Avalonia control that displays the generic projects page, GenericProjectsViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Projects.ViewModels;

namespace CytaVex.Modules.Projects.Views;

public partial class GenericProjectsPage : ReactiveUserControl<GenericProjectsViewModel>
{
    public GenericProjectsPage()
    {
        InitializeComponent();
    }
}
