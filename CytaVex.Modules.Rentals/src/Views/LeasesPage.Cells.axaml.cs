/*
 * Builds the code-defined cell controls for the leases page, each bound to properties of the row
 * object that is its data context. Link cells reach commands on the page's view model through
 * PageCommand and pass the row itself as the command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
{
    private static Control CreateLabelText() => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Label"),
    };

    private static Control CreateSecondLabelText() => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Label"),
    };

    private static Control CreateThirdLabelText() => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Label"),
    };

    private static Control CreateLocalizedText(IServiceProvider serviceProvider)
    {
        var textBlock = new TextBlock();
        // An empty Binding targets the data context itself. A binding result is attached to Text,
        // and any other result is shown as its string, or null.
        var localized = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
        if (localized is IBinding binding)
            textBlock[!TextBlock.TextProperty] = binding;
        else
            textBlock.Text = localized?.ToString();
        return textBlock;
    }

    private static Control CreateNumberCell() => new TextBlock
    {
        Classes = { "RowTitle" },
        [!TextBlock.TextProperty] = new Binding("Number"),
    };

    private static Control CreateTenantCell() => new Button
    {
        Classes = { "EntityLink" },
        HorizontalAlignment = HorizontalAlignment.Left,
        [!ToolTip.TipProperty] = new Binding("TenantName"),
        [!Button.CommandProperty] = PageCommand("OpenTenantCommand"),
        [!Button.CommandParameterProperty] = new Binding(),
        [!ContentControl.ContentProperty] = new Binding("TenantName"),
    };

    /// <summary>
    /// Both children share one Panel slot, and HasListing decides which one shows: a link button
    /// when it is true, gray text when the "!HasListing" negation is true.
    /// </summary>
    private static Control CreatePropertyCell() => new Panel
    {
        Children =
        {
            new Button
            {
                Classes = { "EntityLink" },
                HorizontalAlignment = HorizontalAlignment.Left,
                [!Visual.IsVisibleProperty] = new Binding("HasListing"),
                [!Button.CommandProperty] = PageCommand("OpenListingCommand"),
                [!Button.CommandParameterProperty] = new Binding(),
                [!ContentControl.ContentProperty] = new Binding("PropertyLabel"),
            },
            new TextBlock
            {
                [!Visual.IsVisibleProperty] = new Binding("!HasListing"),
                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("GrayBrush"),
                [!TextBlock.TextProperty] = new Binding("PropertyLabel"),
            },
        },
    };

    private static Control CreateRentCell() => new TextBlock
    {
        FontWeight = FontWeight.SemiBold,
        [!TextBlock.TextProperty] = new Binding("RentText"),
    };

    /// <summary>
    /// The cell's own DataContext is the row, so the command path starts from the nearest
    /// UserControl ancestor instead. That ancestor is normally this page. Any other UserControl
    /// placed between the cell and the page would be found first.
    /// </summary>
    private static Binding PageCommand(string commandName) => new Binding("DataContext." + commandName)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
        {
            AncestorType = typeof(UserControl),
        },
    };
}
