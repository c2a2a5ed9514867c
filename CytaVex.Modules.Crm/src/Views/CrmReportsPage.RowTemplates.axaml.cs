/*
 * Builds in code the row templates of the CRM reports page: share rows with a colored bar, and an
 * activity row for each colleague. Every control binds by property name to the row item set as its
 * data context. Share items must therefore expose Label, BarWidth, Count and ShareText, and agent
 * items the six column names listed below. Missing names simply leave the cell empty rather than
 * failing the build.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;
public partial class CrmReportsPage : ReactiveUserControl<ViewModels.CrmReportsViewModel>
{
    /// <summary>
    /// Loss rows and viewing rows differ only in the brush key of the bar.
    /// </summary>
    private static Control BuildLossRowTemplate() => BuildBarRow("RedBrush");
    private static Control BuildViewingRowTemplate() => BuildBarRow("BlueBrush");

    /// <summary>One share row: label, a bar as wide as the share, the count and the share text.</summary>
    private static Control BuildBarRow(string barBrushKey)
    {
        // The label column is fixed at 180. The bar takes the remaining width, and the count and
        // share columns size to their content.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("180,*,Auto,Auto") };
        ApplyMargin(row, "GapDefaultBottom");
        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        label.Classes.Add("Body");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        row.Children.Add(label);
        var bar = new Border { Height = 10, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(bar, 1);
        BindResource(bar, Border.BackgroundProperty, barBrushKey);
        // The width comes straight from the item's BarWidth in layout units. Left alignment keeps
        // the bar from stretching across the star column.
        bar.Bind(Layoutable.WidthProperty, new Binding("BarWidth"));
        row.Children.Add(bar);
        var count = new TextBlock { Margin = new Thickness(12, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(count, 2);
        count.Classes.Add("BodyStrong");
        count.Bind(TextBlock.TextProperty, new Binding("Count"));
        row.Children.Add(count);
        // A fixed width of 46 with right alignment keeps the share figures lined up from row to
        // row.
        var share = new TextBlock { Width = 46, TextAlignment = Avalonia.Media.TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(share, 3);
        share.Classes.Add("Meta");
        share.Bind(TextBlock.TextProperty, new Binding("ShareText"));
        row.Children.Add(share);
        return row;
    }

    /// <summary>One colleague's activity: name, interactions, calls, meetings, follow-ups done, owned clients.</summary>
    private static Control BuildAgentRowTemplate()
    {
        // The name column takes the free width. The five numeric columns use fixed widths, so
        // figures stay aligned across rows.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,90,90,90,110,110") };
        ApplyMargin(row, "GapDefaultBottom");
        string[] paths = ["UserName", "Interactions", "Calls", "Meetings", "FollowUpsCompleted", "OwnedClients"];
        for (var i = 0; i < paths.Length; i++)
        {
            // The name is left aligned and the numbers right aligned. Columns from index 2 on
            // (calls, meetings, follow-ups, owned clients) are dimmed to 0.75 so the name and
            // interaction total stand out.
            var cell = new TextBlock { TextAlignment = i == 0 ? Avalonia.Media.TextAlignment.Left : Avalonia.Media.TextAlignment.Right, Opacity = i > 1 ? 0.75 : 1 };
            cell.Classes.Add("Body");
            cell.Bind(TextBlock.TextProperty, new Binding(paths[i]));
            Grid.SetColumn(cell, i);
            row.Children.Add(cell);
        }
        return row;
    }
}
