/*
 * Flashes the grid row of a pending lease when the view model signals a highlight request. Each
 * signal looks up the rendered top-level row for HighlightedLeaseId and flashes its wrapper,
 * clearing the id once it has flashed.
 */
using System;
using System.Linq;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using CytaVex.Modules.Rentals.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
{
    public LeasesPage()
    {
        InitializeComponent();
        // The subscription is tied to activation, so it is disposed when the control deactivates.
        this.WhenActivated(disposables =>
        {
            // Lights the lease whose Pay dialog was opened, after the list is rendered.
            ViewModel?.HighlightRequested
                .Subscribe(_ => TryHighlightPending())
                .DisposeWith(disposables);
        });
    }

    private void TryHighlightPending()
    {
        var vm = ViewModel;
        if (vm is null || vm.HighlightedLeaseId is not { } id)
        {
            return;
        }

        // The top-level lease row (its status pill) for that lease.
        var matches = this.GetVisualDescendants()
            .OfType<Avalonia.Controls.DataGridRow>()
            .Where(r => r.DataContext is LeaseRentRow row && row.Lease.Id == id && !row.IsChild);
        // Only the first matching row is handled. If none is rendered yet, the id stays set for a
        // later signal.
        foreach (var row in matches)
        {
            HighlightIfVisible();
            return;

            void HighlightIfVisible()
            {
                var wrapper = UI.Controls.HighlightWrapper.FindAncestor(row);
                // The id is cleared only after a flash, so a hidden wrapper leaves the request
                // pending.
                if (wrapper.IsVisible)
                {
                    wrapper.FlashAttention();
                    vm.HighlightedLeaseId = null;
                }
            }
        }
    }
}
