/*
 * Code-behind for the project edit window. Through ReactiveWindow, the window's ViewModel property
 * has the type EditProjectViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using cytaVex.Core.Interactions;
using cytaVex.Modules.Parties.Dto;
using cytaVex.Modules.Projects.Dto;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;

namespace cytaVex.Modules.Projects.Views.ProjectsList;

public partial class EditProject : ReactiveWindow<EditProjectViewModel>
{
    public EditProject()
    {
        
        InitializeComponent();
        // The activation block is empty. Any bindings that must be released when the window
        // deactivates would be added to disposables here.
        this.WhenActivated(disposables =>
        {});
    }
}
