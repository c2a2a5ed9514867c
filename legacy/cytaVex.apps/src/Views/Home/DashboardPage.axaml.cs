/*
 * Dashboard view for its view model that loads its markup and keeps the upcoming-payment calendar
 * from showing dates before now.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.apps.ViewModels.Home;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace cytaVex.apps.Views.Home;

public partial class DashboardPage : ReactiveUserControl<DashboardViewModel>
{
    public DashboardPage()
    {

        InitializeComponent();
        // Runs after InitializeComponent, which creates the named calendar control.
        UpcomingPaymentCalendar.DisplayDateStart = DateTime.Now;


    }

    /// <summary>
    /// Each read builds a new RoutingState, so no navigation stack is kept between reads.
    /// </summary>
    public RoutingState Router => new RoutingState();
}
