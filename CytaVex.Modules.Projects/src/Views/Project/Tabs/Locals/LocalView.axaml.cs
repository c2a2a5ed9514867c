/*
 * Code-behind for a view bound to LocalViewModel that opens the client search popup on a pointer
 * release and closes it when a searched client's select button is clicked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using Avalonia.Threading;
using System.Reactive;
using DynamicData;
using DynamicData.Aggregation;
using ReactiveUI.Validation.Extensions;
using Avalonia.Layout;
using cytaVex.Modules.Projects.Models.Enums;
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.Views;
using System.Reactive.Disposables;
using AutoMapper;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals
{
    public partial class LocalView : ReactiveUserControl<LocalViewModel>
    {
        public LocalView()
        {
            // Loads the XAML, which creates the named SearchClientPopup used by both handlers, so
            // it must run first.
            InitializeComponent();
        }

        private void OnSearchedClientSelectClick(object? sender, RoutedEventArgs e)
        {
            SearchClientPopup.Close();
        }

        private void SearchClientTextBoxPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Releasing the pointer again while the popup is showing leaves it open as it is.
            if(SearchClientPopup.IsOpen)
                return;

            SearchClientPopup.Open();
        }
    }
}
