/*
 * Builds the widget's XAML layout and starts its payment calendar at the current date.
 */
using System;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Home.ViewModels;

namespace CytaVex.Modules.Home.Views
{
    public partial class OverviewWidgetView : ReactiveUserControl<OverviewWidgetViewModel>
    {
        public OverviewWidgetView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the calendar field.
            UpcomingPaymentCalendar.DisplayDateStart = DateTime.Now;
        }
    }
}
