/*
 * Avalonia control that displays the visit-logging form, LogListingVisitViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class LogListingVisitView : ReactiveUserControl<LogListingVisitViewModel>
{
    public LogListingVisitView()
    {
        InitializeComponent();
    }
}
