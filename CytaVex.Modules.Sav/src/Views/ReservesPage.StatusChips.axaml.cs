/*
 * Builds part of the reserves page in code. The constructor passes the control's width to the view
 * model on every resize. A static helper builds a horizontal row of three chips bound to the
 * current data context: status, out-of-warranty and replan. It looks up spacing, a key-to-brush
 * converter and a localized label through the given service provider.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
{
    public ReservesPage()
    {
        InitializeComponent();
        SizeChanged += (_, _) =>
        {
            // A resize that happens before a view model is set is dropped, so the width only
            // arrives on the next resize.
            if (ViewModel is not null) ViewModel.ViewportWidth = Bounds.Width;
        };
    }

    private static Control BuildStatusChips(IServiceProvider services)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // If the resource is missing or is not a double, the panel keeps its default spacing.
        if (new StaticResourceExtension("GapTight").ProvideValue(services) is double gap)
            panel.Spacing = gap;

        // If the resource is not a value converter, this is null and the colour bindings below run
        // with no converter.
        var keyToBrush = new StaticResourceExtension("KeyToBrush").ProvideValue(services) as IValueConverter;

        var statusChip = new Border();
        statusChip.Classes.Add("Chip");
        // Binding paths resolve against whatever data context the panel inherits.
        statusChip.Bind(Border.BackgroundProperty, new Binding("StatusBgKey") { Converter = keyToBrush });
        var statusText = new TextBlock();
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusFgKey") { Converter = keyToBrush });
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        statusChip.Child = statusText;
        panel.Children.Add(statusChip);

        var warrantyChip = new Border();
        warrantyChip.Classes.Add("Chip");
        warrantyChip.Classes.Add("ChipWarn");
        // The chip is shown only while the flag is true.
        warrantyChip.Bind(IsVisibleProperty, new Binding("IsOutOfWarranty"));
        var warrantyText = new TextBlock { FontWeight = FontWeight.SemiBold };
        var localized = new LanguageLocalizeExtension("ReserveOutOfWarranty").ProvideValue(services);
        // The extension may give back either a binding or a plain value, so both cases are
        // handled.
        if (localized is IBinding localizedBinding)
            warrantyText.Bind(TextBlock.TextProperty, localizedBinding);
        else
            warrantyText.Text = localized?.ToString();
        warrantyChip.Child = warrantyText;
        panel.Children.Add(warrantyChip);

        var replanChip = new Border();
        replanChip.Classes.Add("Chip");
        replanChip.Classes.Add("ChipDanger");
        replanChip.Bind(IsVisibleProperty, new Binding("IsReplanFlagged"));
        var replanText = new TextBlock { FontWeight = FontWeight.SemiBold };
        replanText.Bind(TextBlock.TextProperty, new Binding("ReplanText"));
        replanChip.Child = replanText;
        panel.Children.Add(replanChip);

        return panel;
    }
}
