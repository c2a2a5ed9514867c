using System;
using System.Linq;
using CytaVex.Apps.ViewModels.Home;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Views.Home;

public partial class DashboardPage : ReactiveUserControl<DashboardViewModel>
{
    private const double WheelStep = 50d;

    public DashboardPage()
    {
        InitializeComponent();
        // Tunnel routing lets the page decide before inner ScrollViewers see the wheel; marking it
        // handled here keeps it from them.
        AddHandler(InputElement.PointerWheelChangedEvent, OnPointerWheelTunnel,
            RoutingStrategies.Tunnel, handledEventsToo: false);
    }

    private void OnPointerWheelTunnel(object? sender, PointerWheelEventArgs e)
    {
        if (e.Delta.Y == 0) return;

        var page = this.FindControl<ScrollViewer>("PageScroll");
        if (page is null) return;

        // Left unhandled, the event continues to the inner list.
        if (CanScrollFurther(e.Source as Visual, page, e.Delta.Y)) return;

        // El cálculo de altura máxima: extent puede ser 0 antes del primer layout.
        var max = Math.Max(0, page.Extent.Height - page.Viewport.Height);
        if (max <= 0) return;

        // Positive Delta.Y scrolls up: Delta.Y 1 at offset 300 gives 250, clamped to 0..max.
        page.Offset = page.Offset.WithY(Math.Clamp(page.Offset.Y - e.Delta.Y * WheelStep, 0, max));
        e.Handled = true;
    }

    /// <summary>
    /// ¿Hay un ScrollViewer anidado entre <paramref name="source"/> y la página que todavía pueda
    /// recorrer en <paramref name="delta"/>? Si lo hay, la rueda le pertenece a él.
    /// </summary>
    private static bool CanScrollFurther(Visual? source, ScrollViewer page, double delta)
    {
        for (var cur = source; cur is not null && cur != page; cur = cur.GetVisualParent())
        {
            if (cur is not ScrollViewer sv) continue;
            var max = sv.Extent.Height - sv.Viewport.Height;
            if (max <= 1) continue;
            // Within 1 pixel of either end, an inner list counts as exhausted and the page takes
            // over.
            if (delta < 0 && sv.Offset.Y < max - 1) return true; // hacia abajo
            if (delta > 0 && sv.Offset.Y > 1) return true;       // hacia arriba
        }
        return false;
    }
}
