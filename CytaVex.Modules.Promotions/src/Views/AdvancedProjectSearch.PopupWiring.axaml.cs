/*
 * Keeps the project search popup's controls in step with its view model. Each time an
 * AdvancedProjectSearchViewModel becomes the DataContext, it subscribes to three of that model's
 * properties and copies their values into the tree view, the name text box and the popup toggle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using CytaVex.Application.Server.Api.Models.Promotions;
using CytaVex.Modules.Promotions.ViewModels;

namespace CytaVex.Modules.Promotions.Views;

/// <summary>
/// Vue XAML : recherche avancée de projets (popup ComboBox).
/// </summary>
public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Any other kind of data context is ignored, so the controls keep whatever values they
        // last had.
        if (DataContext is not AdvancedProjectSearchViewModel vm)
            return;

        vm.WhenAnyValue(v => v.ListItems)
            .Subscribe(items => TreeViewProject.ItemsSource = items);

        vm.WhenAnyValue(v => v.ParentPicked)
            .Subscribe(p => AdvancedNameProject.Text = p is not null ? vm.GetDisplayText(p) : "");

        vm.WhenAnyValue(v => v.ProjectName)
            .Subscribe(name =>
            {
                // Clearing the project name also closes the popup if it is open.
                if (string.IsNullOrEmpty(name) && IsPopUpOpen.IsChecked == true)
                    IsPopUpOpen.IsChecked = false;
                // The comparison avoids assigning a text that already matches the name.
                if (AdvancedNameProject.Text != name)
                    AdvancedNameProject.Text = name;
            });
    }

    /// <summary>
    /// Construct a new instance of <see cref="AdvancedProjectSearch" />.
    /// </summary>
    public AdvancedProjectSearch()
    {
        InitializeComponent();
    }
}
