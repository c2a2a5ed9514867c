/*
 * Builds in code a left-aligned horizontal row of chips for one lease, with style classes and
 * resources looked up from the running application. Each chip is a Border holding a TextBlock, and
 * all content comes from bindings resolved against whatever DataContext the returned panel
 * inherits. The status chip is always visible. The overdue, notice and deposit chips show only
 * when their bound flag or text allows it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
{
    private static StackPanel BuildLeaseChips()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Spacing is applied only when the resource exists and is a double; otherwise the panel
        // keeps its default spacing.
        if (Application.Current!.TryFindResource("GapTight", out var gap) && gap is double spacing)
        {
            panel.Spacing = spacing;
        }

        // If the resource is missing or is not an IValueConverter, this is null and the status
        // chip's brush bindings run with no converter.
        var keyToBrush = Application.Current!.TryFindResource("KeyToBrush", out var converter)
            ? converter as IValueConverter
            : null;

        // Lease status
        var status = new Border();
        panel.Children.Add(status);
        status.Classes.Add("Chip");
        // StatusBgKey and StatusFgKey hold keys that the converter turns into brushes.
        status.Bind(Border.BackgroundProperty, new Binding("StatusBgKey") { Converter = keyToBrush });
        var statusText = new TextBlock();
        status.Child = statusText;
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusFgKey") { Converter = keyToBrush });
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));

        // Overdue payments
        var overdue = new Border();
        panel.Children.Add(overdue);
        overdue.Classes.Add("Chip");
        overdue.Classes.Add("ChipDanger");
        overdue.Bind(Visual.IsVisibleProperty, new Binding("HasOverdue"));
        var overdueText = new TextBlock();
        overdue.Child = overdueText;
        overdueText.Bind(TextBlock.TextProperty, new Binding("OverdueText"));

        // Notice
        var notice = new Border();
        panel.Children.Add(notice);
        notice.Classes.Add("Chip");
        notice.Bind(Visual.IsVisibleProperty, new Binding("HasNotice"));
        // A dynamic resource lets the brush follow resource changes at runtime.
        notice.Bind(Border.BackgroundProperty, new DynamicResourceExtension("LightYellowBrush"));
        var noticeText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        notice.Child = noticeText;
        noticeText.Bind(TextBlock.TextProperty, new Binding("NoticeText"));

        // Deposit
        var deposit = new Border();
        panel.Children.Add(deposit);
        deposit.Classes.Add("Chip");
        // The chip is hidden when DepositText is null or empty.
        deposit.Bind(Visual.IsVisibleProperty, new Binding("DepositText") { Converter = StringConverters.IsNotNullOrEmpty });
        // The tooltip carries the full text, because the visible text is trimmed.
        deposit.Bind(ToolTip.TipProperty, new Binding("DepositText"));
        var depositText = new TextBlock();
        deposit.Child = depositText;
        depositText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayBrush"));
        depositText.Bind(TextBlock.TextProperty, new Binding("DepositText"));
        // Text longer than 240 units of width ends in an ellipsis.
        depositText.TextTrimming = TextTrimming.CharacterEllipsis;
        depositText.MaxWidth = 240;

        return panel;
    }
}
