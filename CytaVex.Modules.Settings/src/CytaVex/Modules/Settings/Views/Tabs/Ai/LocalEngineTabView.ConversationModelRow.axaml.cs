/*
 * Builds in code one list row for a conversation model. The row has three columns: a radio button
 * showing the label, name, an optional recommended chip and a description; a status column with an
 * install-state chip and size text; and a download button. All texts and visibilities bind to the
 * row's own data context. The choose and download commands come from the enclosing UserControl's
 * DataContext and receive the row item as their parameter. Localized strings go through Localize,
 * the only consumer of serviceProvider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

namespace CytaVex.Modules.Settings.Views.Tabs.Ai
{
    public partial class LocalEngineTabView : ReactiveUserControl<LocalEngineTabViewModel>
    {
        /// <summary>
        /// Returns a fresh, unattached control tree on each call, so every list item gets its own
        /// row whose bindings resolve once it is placed under an item's data context.
        /// </summary>
        private static Control BuildModelRow(IServiceProvider serviceProvider)
        {
            var row = new Border();
            row.Classes.Add("ListRow");

            // "*" gives the choice all remaining width, while the two Auto columns shrink to fit
            // the status stack and the download button.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
            };
            // Spacing follows the resource observable, so the value arrives once the grid can
            // reach the resource through the tree and tracks later changes to it.
            grid.Bind(Grid.ColumnSpacingProperty, grid.GetResourceObservable("GapComfortable"));
            row.Child = grid;

            var choice = new RadioButton
            {
                GroupName = "LocalAiConversationModel",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetColumn(choice, 0);
            // OneWay keeps a click from writing IsSelected back. Selection changes run through the
            // command, and the check mark only mirrors the view model.
            choice.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.OneWay });
            // An empty Binding resolves to the DataContext itself, so the command receives the
            // row's item.
            choice.Bind(Button.CommandParameterProperty, new Binding());
            choice.Bind(Button.CommandProperty, ParentCommand("ChooseModelCommand"));
            grid.Children.Add(choice);

            var details = new StackPanel();
            details.Bind(StackPanel.SpacingProperty, details.GetResourceObservable("GapTight"));
            choice.Content = details;

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Bind(StackPanel.SpacingProperty, header.GetResourceObservable("GapDefault"));
            details.Children.Add(header);

            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            label.Classes.Add("BodyStrong");
            header.Children.Add(label);

            var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Classes.Add("Meta");
            header.Children.Add(name);

            var recommended = new Border();
            recommended.Classes.Add("Chip");
            recommended.Classes.Add("ChipInfo");
            // The chip is collapsed unless IsRecommended is true.
            recommended.Bind(Visual.IsVisibleProperty, new Binding("IsRecommended"));
            header.Children.Add(recommended);

            var recommendedText = new TextBlock();
            Localize(recommendedText, TextBlock.TextProperty, "AiLocalModelRecommended", serviceProvider);
            recommended.Child = recommendedText;

            var description = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 19d
            };
            description.Bind(TextBlock.TextProperty, new Binding("Description"));
            description.Classes.Add("Meta");
            details.Children.Add(description);

            var status = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(status, 1);
            status.Bind(StackPanel.SpacingProperty, status.GetResourceObservable("GapTight"));
            grid.Children.Add(status);

            var state = new Border { HorizontalAlignment = HorizontalAlignment.Right };
            state.Classes.Add("Chip");
            // Each class is present only while its binding is true. When neither IsInstalled nor
            // IsAbsent is true, the chip keeps only its base Chip style.
            state.BindClass("ChipOk", new Binding("IsInstalled"), null);
            state.BindClass("ChipWarn", new Binding("IsAbsent"), null);
            status.Children.Add(state);

            var stateText = new TextBlock();
            stateText.Bind(TextBlock.TextProperty, new Binding("StateText"));
            state.Child = stateText;

            var size = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
            size.Bind(TextBlock.TextProperty, new Binding("SizeText"));
            size.Classes.Add("Meta");
            // Hides the size line when SizeText is null or empty, so it takes no room in the
            // status stack.
            size.Bind(Visual.IsVisibleProperty, new Binding("SizeText") { Converter = StringConverters.IsNotNullOrEmpty });
            status.Children.Add(size);

            var download = new Button { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(download, 2);
            download.Classes.Add("Secondary");
            download.Bind(Visual.IsVisibleProperty, new Binding("CanDownload"));
            download.Bind(Button.CommandParameterProperty, new Binding());
            download.Bind(Button.CommandProperty, ParentCommand("DownloadModelCommand"));
            Localize(download, ContentControl.ContentProperty, "AiLocalModelDownload", serviceProvider);
            grid.Children.Add(download);

            return row;
        }

        /// <summary>
        /// The row's DataContext is the item, so commands on the tab view model are reached by
        /// walking up to the nearest UserControl. For example, "DownloadModelCommand" becomes the
        /// path "DataContext.DownloadModelCommand" on that ancestor.
        /// </summary>
        private static Binding ParentCommand(string command)
        {
            return new Binding($"DataContext.{command}")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            };
        }

        private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
        {
            // The extension may yield a live binding or a fixed value, depending on what it
            // resolves with the given provider.
            object value = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
            if (value is IBinding binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                // Anything that is not a binding is assigned once and will not follow later
                // changes.
                target.SetValue(property, value);
            }
        }
    }
}
