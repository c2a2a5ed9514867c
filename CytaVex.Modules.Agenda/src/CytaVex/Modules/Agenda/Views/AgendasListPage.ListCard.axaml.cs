/*
 * Builds, in code, the card shown for one agenda row: a bordered surface holding a four-column
 * grid with the time, a title over a line of meta texts, a status chip and a set of row actions.
 * BuildListCard assembles the tree, resolving sizes, spacing, icons and the converter as static
 * resources through the given service provider, while the two card brushes stay linked as dynamic
 * resources. Texts and visibility bind to the row's inherited data context, but commands are read
 * from the DataContext of the nearest ancestor UserControl. ApplyValue lets any resolved value
 * arrive either as a plain value or as a binding.
 */
#pragma warning disable
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using System;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda.Views
{
    public partial class AgendasListPage : ReactiveUserControl<AgendasListViewModel>
    {
        private partial class Builders
        {
            /// <summary>
            /// Returns the root Border typed as object; every resource key named here is looked up
            /// through serviceProvider while the tree is built.
            /// </summary>
            public static object BuildListCard(IServiceProvider serviceProvider)
            {
                var card = new Border();
                ApplyValue(card, Border.CornerRadiusProperty, StaticResource("CornerRadiusSurface", serviceProvider));
                ApplyValue(card, Decorator.PaddingProperty, StaticResource("PaddingControl", serviceProvider));
                ApplyValue(card, Layoutable.MarginProperty, StaticResource("GapTightBottom", serviceProvider));
                // Using dynamic resource bindings here means a later change to AppCardBrush or
                // CardBorderBrush in the resource tree also restyles cards that already exist.
                card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AppCardBrush"));
                card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("CardBorderBrush"));
                ApplyValue(card, Border.BorderThicknessProperty, StaticResource("BorderThin", serviceProvider));

                var grid = new Grid();
                card.Child = grid;
                // The time, the status chip and the actions take only the width they need, and the
                // details column takes whatever width is left between them.
                grid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto");
                ApplyValue(grid, Grid.ColumnSpacingProperty, StaticResource("GapComfortable", serviceProvider));

                var timeText = new TextBlock();
                grid.Children.Add(timeText);
                Grid.SetColumn(timeText, 0);
                timeText.Classes.Add("BodyStrong");
                timeText.VerticalAlignment = VerticalAlignment.Center;
                // TimeText and the other plain binding paths resolve against the row item that the
                // card inherits as its data context.
                timeText.Bind(TextBlock.TextProperty, new Binding("TimeText"));

                var details = new StackPanel();
                grid.Children.Add(details);
                Grid.SetColumn(details, 1);
                ApplyValue(details, StackPanel.SpacingProperty, StaticResource("GapTight", serviceProvider));
                details.VerticalAlignment = VerticalAlignment.Center;

                var titleText = new TextBlock();
                details.Children.Add(titleText);
                titleText.Classes.Add("RowTitle");
                titleText.Bind(TextBlock.TextProperty, new Binding("DisplayTitle"));

                var meta = new StackPanel();
                details.Children.Add(meta);
                meta.Orientation = Orientation.Horizontal;
                ApplyValue(meta, StackPanel.SpacingProperty, StaticResource("GapDefault", serviceProvider));
                // TypeText is always shown, while client, carrier and location are hidden whenever
                // their value is null or empty.
                meta.Children.Add(CreateMetaText("TypeText", false));
                meta.Children.Add(CreateMetaText("ClientText", true));
                meta.Children.Add(CreateMetaText("CarrierText", true));
                meta.Children.Add(CreateMetaText("Location", true));

                var statusChip = new Border();
                grid.Children.Add(statusChip);
                Grid.SetColumn(statusChip, 2);
                statusChip.Classes.Add("Chip");
                statusChip.VerticalAlignment = VerticalAlignment.Center;

                var statusText = new TextBlock();
                statusChip.Child = statusText;
                // The row supplies only a brush key; the KeyToBrush converter, resolved once and
                // cast to IValueConverter, turns that key into the foreground brush.
                statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrushKey")
                {
                    Converter = (IValueConverter)StaticResource("KeyToBrush", serviceProvider)
                });
                statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));

                var rowActions = new RowActions();
                grid.Children.Add(rowActions);
                Grid.SetColumn(rowActions, 3);
                rowActions.VerticalAlignment = VerticalAlignment.Center;

                var actions = new StackPanel();
                rowActions.Actions = actions;
                // An empty Binding passes the whole row data context as the command parameter.
                actions.Children.Add(CreateAction("OpenInNewWindowIcon", "OpenAgendaViewCommand", new Binding(), "Open", false, serviceProvider));
                actions.Children.Add(CreateAction("EditIcon", "EditAgendaCommand", new Binding(), "Edit", false, serviceProvider));
                // StringFormat packs the id and the target status into one string, so for Id 42
                // the parameter is "42|Completed"; both status actions share SetStatusCommand and
                // differ only in this suffix.
                actions.Children.Add(CreateAction("UserTickedIcon", "SetStatusCommand", new Binding("Id") { StringFormat = "{0}|Completed" }, "AgendaMarkHonored", true, serviceProvider));
                actions.Children.Add(CreateAction("CancelIcon", "SetStatusCommand", new Binding("Id") { StringFormat = "{0}|Missed" }, "AgendaMarkMissed", true, serviceProvider));

                return card;
            }

            /// <summary>
            /// With hideWhenEmpty, a second binding on the same path drives IsVisible through
            /// StringConverters.IsNotNullOrEmpty, so a value of null or "" hides the text and
            /// "Acme" shows it.
            /// </summary>
            private static TextBlock CreateMetaText(string path, bool hideWhenEmpty)
            {
                var text = new TextBlock();
                text.Classes.Add("RowMeta");
                text.Bind(TextBlock.TextProperty, new Binding(path));
                if (hideWhenEmpty)
                {
                    text.Bind(Visual.IsVisibleProperty, new Binding(path)
                    {
                        Converter = StringConverters.IsNotNullOrEmpty
                    });
                }
                return text;
            }

            /// <summary>
            /// commandName is looked up on the ancestor UserControl's DataContext rather than on
            /// the row, which lets every card share one page-level command.
            /// </summary>
            private static ToolbarAction CreateAction(string iconKey, string commandName, Binding commandParameter, string textKey, bool onlyWhenOpen, IServiceProvider serviceProvider)
            {
                var action = new ToolbarAction();
                ApplyValue(action, ToolbarAction.IconProperty, StaticResource(iconKey, serviceProvider));
                if (onlyWhenOpen)
                {
                    // The "!" prefix negates the bound value, so the action is visible only while
                    // IsClosed is false.
                    action.Bind(Visual.IsVisibleProperty, new Binding("!IsClosed"));
                }
                action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                action.Bind(ToolbarAction.CommandParameterProperty, commandParameter);
                // The label is localized from textKey through the service provider; ApplyValue
                // binds it if that lookup returns a binding.
                ApplyValue(action, ToolbarAction.TextProperty, new LanguageLocalizeExtension(textKey).ProvideValue(serviceProvider));
                return action;
            }

            /// <summary>
            /// Resolves key through serviceProvider when the card is built, unlike the dynamic
            /// brush bindings used for the card surface.
            /// </summary>
            private static object StaticResource(string key, IServiceProvider serviceProvider)
            {
                return new StaticResourceExtension(key).ProvideValue(serviceProvider);
            }

            /// <summary>
            /// Looked-up results may be either a binding or a concrete value, so a binding is
            /// attached with Bind and anything else is stored with SetValue.
            /// </summary>
            private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object value)
            {
                if (value is IBinding binding)
                {
                    target.Bind(property, binding);
                }
                else
                {
                    target.SetValue(property, value);
                }
            }
        }
    }
}
