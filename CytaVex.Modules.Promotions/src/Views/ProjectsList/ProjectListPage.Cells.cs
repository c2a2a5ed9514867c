/*
 * Builds four grid cells of the project list in code, each binding by path to the project of its
 * row. They are the name trimmed with an ellipsis, the overall total through the CurrencyConverter
 * resource, the localized current status in the BlueBrush colour, and a progress bar with its
 * percentage.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

/// <summary>
/// The grid cells of the project lists that no other piece of the page builds: draft name,
/// total, status and progress. Each binds to the row's project.
/// </summary>
public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    private Control BuildDraftNameCell()
    {
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        name.Classes.Add("RowTitle");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        return name;
    }

    private Control BuildTotalCell()
    {
        var total = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        total.Classes.Add("BodyStrong");
        total.Bind(TextBlock.TextProperty, new Binding("OverAllTotal")
        {
            Converter = (IValueConverter?)FindStaticResource("CurrencyConverter")
        });
        return total;
    }

    private Control BuildStatusCell()
    {
        var status = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        status.Classes.Add("Meta");
        // The indexer with the ! operator binds Foreground to the dynamic resource, so the colour
        // follows changes to BlueBrush.
        status[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BlueBrush");
        // The extension gets a binding instead of a fixed key, so the row's status value is the
        // localization key and the text follows it. The result may be a binding or a plain string,
        // and both are handled.
        var text = new LanguageLocalizeExtension(new Binding("CurrentProjectStatus")).ProvideValue(null!);
        if (text is IBinding binding)
            status.Bind(TextBlock.TextProperty, binding);
        else
            status.Text = text as string;
        return status;
    }

    private Control BuildProgressCell()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        // Progress is read on a 0 to 100 scale, and values outside it are held at the bar's ends.
        var bar = new ProgressBar { Minimum = 0, Maximum = 100, Width = 90, VerticalAlignment = VerticalAlignment.Center };
        bar.Bind(RangeBase.ValueProperty, new Binding("Progress"));
        panel.Children.Add(bar);
        var percent = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        percent.Classes.Add("Meta");
        // Example: a Progress of 42.6 shows as "43 %", because the format keeps no decimals.
        percent.Bind(TextBlock.TextProperty, new Binding("Progress") { StringFormat = "{0:0} %" });
        panel.Children.Add(percent);
        return panel;
    }
}
