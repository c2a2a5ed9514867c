/*
 * Builds the pieces of one quote row in code: a title, a colored status chip and a wrapping reason
 * line. Each binding names only a property path, so it reads from whatever data context the
 * control inherits. The chip's two colors come from key strings passed through the "KeyToBrush"
 * converter resource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

/// <summary>Overview/Timeline-Screen für Angebote — zeigt alle Anfragen/Angebote mit Status-Chip und Aktionen.</summary>
public partial class QuoteOverviewView : ReactiveUserControl<QuoteOverviewViewModel>
{
    public QuoteOverviewView()
    {
        InitializeComponent();
    }

    private Control BuildRequesterTitle()
    {
        var title = new TextBlock();
        title.Classes.Add("RowTitle");
        title.Bind(TextBlock.TextProperty, new Binding("RequesterName"));
        return title;
    }

    private Control BuildStatusChip()
    {
        var chip = new Border();
        chip.Classes.Add("Chip");
        chip.HorizontalAlignment = HorizontalAlignment.Left;
        // If "KeyToBrush" is missing or is not an IValueConverter, the cast gives null and the
        // binding runs without a converter.
        chip.Bind(Border.BackgroundProperty, new Binding("StatusBgKey")
        {
            Converter = this.FindResource("KeyToBrush") as IValueConverter
        });

        var label = new TextBlock();
        chip.Child = label;
        label.Classes.Add("Micro");
        label.Bind(TextBlock.ForegroundProperty, new Binding("StatusFgKey")
        {
            Converter = this.FindResource("KeyToBrush") as IValueConverter
        });
        label.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        return chip;
    }

    private Control BuildReasonText()
    {
        var reason = new TextBlock();
        reason.Classes.Add("Meta");
        reason.TextWrapping = TextWrapping.Wrap;
        // Hidden when HasReason is false, so rows without a reason take no space.
        reason.Bind(Visual.IsVisibleProperty, new Binding("HasReason"));
        // The margin changes only when the resource exists and is a Thickness; otherwise the
        // default margin stays.
        if (this.FindResource("GapComfortableXTightY") is Thickness gap)
        {
            reason.Margin = gap;
        }
        reason.Bind(TextBlock.TextProperty, new Binding("Reason"));
        return reason;
    }
}
