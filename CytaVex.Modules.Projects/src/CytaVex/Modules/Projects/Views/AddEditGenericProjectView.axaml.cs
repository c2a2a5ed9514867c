/*
 * Avalonia code-behind for a view typed to AddEditGenericProjectViewModel, doing nothing beyond
 * loading its markup.
 */
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Projects.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Projects.Views;

public partial class AddEditGenericProjectView : ReactiveUserControl<AddEditGenericProjectViewModel>
{
    public AddEditGenericProjectView()
    {
        // Loads the paired AXAML markup and builds the controls it declares.
        InitializeComponent();
    }
}
