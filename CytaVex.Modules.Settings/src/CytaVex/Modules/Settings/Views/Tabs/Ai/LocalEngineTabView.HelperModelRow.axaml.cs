/*
 * Builds in code the visual template for one helper-model list row: a three-column grid with the
 * model's label, name, role chip and wrapping description, then a state chip with optional size
 * text, then a download button. All texts and visibilities bind by path to the row's data context.
 * The download command instead comes from the nearest ancestor UserControl's data context, with
 * the row item passed as parameter. Spacings bind to resource observables, so they follow whatever
 * those resource keys resolve to.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

namespace CytaVex.Modules.Settings.Views.Tabs.Ai;

public partial class LocalEngineTabView : ReactiveUserControl<LocalEngineTabViewModel>
{
    /// <summary>
    /// Builds new controls on every call and keeps no state, so each call yields an independent row
    /// tree.
    /// </summary>
    private static Control BuildModelRow()
    {
        var row = new Border { Classes = { "ListRow" } };

        // Column 0 takes the leftover width through "*", so the info text wraps there while the
        // status and button columns size to their content.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        grid.Bind(Grid.ColumnSpacingProperty, grid.GetResourceObservable("GapComfortable"));
        row.Child = grid;

        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(info, 0);
        info.Bind(StackPanel.SpacingProperty, info.GetResourceObservable("GapTight"));
        grid.Children.Add(info);

        var header = new StackPanel { Orientation = Orientation.Horizontal };
        header.Bind(StackPanel.SpacingProperty, header.GetResourceObservable("GapDefault"));
        info.Children.Add(header);

        header.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            Classes = { "BodyStrong" },
            VerticalAlignment = VerticalAlignment.Center
        });
        header.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Name"),
            Classes = { "Meta" },
            VerticalAlignment = VerticalAlignment.Center
        });
        header.Children.Add(new Border
        {
            Classes = { "Chip" },
            Child = new TextBlock { [!TextBlock.TextProperty] = new Binding("RoleText") }
        });

        info.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Description"),
            Classes = { "Meta" },
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 19d
        });

        var status = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(status, 1);
        status.Bind(StackPanel.SpacingProperty, status.GetResourceObservable("GapTight"));
        grid.Children.Add(status);

        var stateChip = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Classes = { "Chip" },
            Child = new TextBlock { [!TextBlock.TextProperty] = new Binding("StateText") }
        };
        // With both bindings false, the chip keeps only its base Chip class.
        stateChip.BindClass("ChipOk", new Binding("IsInstalled"), null);
        stateChip.BindClass("ChipWarn", new Binding("IsAbsent"), null);
        status.Children.Add(stateChip);

        status.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("SizeText"),
            Classes = { "Meta" },
            HorizontalAlignment = HorizontalAlignment.Right,
            [!IsVisibleProperty] = new Binding("SizeText") { Converter = StringConverters.IsNotNullOrEmpty }
        });

        var download = new Button
        {
            Classes = { "Secondary" },
            VerticalAlignment = VerticalAlignment.Center,
            [!IsVisibleProperty] = new Binding("CanDownload"),
            [!Button.CommandParameterProperty] = new Binding(),
            [!Button.CommandProperty] = new Binding("DataContext.DownloadModelCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            }
        };
        Grid.SetColumn(download, 2);

        // The extension can return either a binding or a plain value. A binding is attached to
        // Content, and any other value is assigned once.
        var content = new LanguageLocalizeExtension("AiLocalModelDownload").ProvideValue(null!);
        if (content is IBinding contentBinding)
            download.Bind(ContentControl.ContentProperty, contentBinding);
        else
            download.Content = content;
        grid.Children.Add(download);

        return row;
    }
}
