/*
 * Builds the sidebar's pinned-entity rows in code instead of markup. CreateEntityRow makes one
 * button per entity definition and sets that definition as its DataContext, so the icon, name and
 * tooltip bindings resolve against it. BuildEntityContextMenu then attaches the right-click menu.
 * Every button and menu item calls a command on ViewModel, which the null-forgiving operator
 * assumes is already assigned; calling these methods earlier throws. CreateEntityItemsPanel
 * supplies the container the rows stack in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using CytaVex.Apps.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Mapster;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.ViewModels.Home;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using CytaVex.Apps.Models;
using CytaVex.Apps.ViewModels;
using MenuItem = Avalonia.Controls.MenuItem;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
    /// <summary>
    /// Replaces any context menu already on root with three items: Move Up, Move Down and Unpin,
    /// where Unpin runs the same command as the row's star button.
    /// </summary>
    private void BuildEntityContextMenu(Control root)
    {
        root.ContextMenu = new ContextMenu
        {
            Items =
            {
                new MenuItem
                {
                    // The pathless Binding on each item passes the whole data context in scope as
                    // the command parameter. For a row built by CreateEntityRow, that is the
                    // entity definition set on the button.
                    Header = Localize("MoveUp"),
                    Command = ViewModel!.MoveFavoriteUpCommand,
                    [!MenuItem.CommandParameterProperty] = new Binding(),
                },
                new MenuItem
                {
                    Header = Localize("MoveDown"),
                    Command = ViewModel!.MoveFavoriteDownCommand,
                    [!MenuItem.CommandParameterProperty] = new Binding(),
                },
                new Separator(),
                new MenuItem
                {
                    Header = Localize("Unpin"),
                    Command = ViewModel!.PinSidebarEntityCommand,
                    [!MenuItem.CommandParameterProperty] = new Binding(),
                },
            }
        };
    }

    /// <summary>
    /// Clicking the row opens the entity. The inner star button issues the pin command for the same
    /// definition.
    /// </summary>
    private Control CreateEntityRow(SearchTypeDefinitionBase displayEntityType)
    {
        // Name-based bindings below find their source through this DataContext. The tooltip shows
        // the entity's Name to the right of the row after 700 ms.
        var root = new Button
        {
            DataContext = displayEntityType,
            Classes = { "SidebarEntity" },
            Command = ViewModel!.OpenSidebarEntityCommand,
            CommandParameter = displayEntityType,

            [!ToolTip.TipProperty] = new Binding(nameof(SearchTypeDefinitionBase.Name)),

            [ToolTip.PlacementProperty] = PlacementMode.Right,
            [ToolTip.ShowDelayProperty] = 700,
        };
        // The menu is attached only after DataContext is set, so its parameter bindings resolve to
        // this row's entity.
        BuildEntityContextMenu(root);

        // The middle star column takes the width left over between the two Auto columns. That
        // bounded width is what lets the name trim with an ellipsis instead of pushing the pin
        // button out of view.
        root.Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new Viewbox
                {
                    // The Viewbox scales the icon path uniformly to 14 pixels wide. If the
                    // EntityTypeToIcon resource is missing or is not a converter, the `as` cast
                    // yields null and the binding passes EntityType unconverted. In the same way,
                    // a missing GapDefaultLeft resource falls back to a zero margin.
                    [Grid.ColumnProperty] = 0,
                    Width = 14,
                    VerticalAlignment = VerticalAlignment.Center,

                    Child = new Path
                    {
                        [!Path.DataProperty] = new Binding(nameof(displayEntityType.EntityType))
                        {
                            Converter = this.FindResource("EntityTypeToIcon") as IValueConverter
                        },

                        [!Path.FillProperty] = new DynamicResourceExtension("SidebarForegroundBrush"),

                        Stretch = Stretch.Uniform
                    }
                },

                new TextBlock
                {
                    [Grid.ColumnProperty] = 1,
                    Classes = { "Body" },
                    Margin = this.FindResource("GapDefaultLeft") as Thickness? ?? default,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,

                    [!TextBlock.TextProperty] = new Binding(nameof(displayEntityType.Name))
                },

                // PIN ACTION
                new Button
                {
                    [Grid.ColumnProperty] = 2,
                    Classes = { "PinAction", "AlwaysVisible" },
                    Command = ViewModel!.PinSidebarEntityCommand,
                    CommandParameter = displayEntityType,

                    [ToolTip.TipProperty] = Localize("Unpin"),

                    VerticalAlignment = VerticalAlignment.Center,

                    Content = new Viewbox
                    {
                        Width = 12,

                        Child = new Path
                        {
                            Data = Geometry.Parse("M8,1 L10.06,5.9 15.35,6.32 11.32,9.77 12.55,14.93 8,12.16 3.45,14.93 4.68,9.77 0.65,6.32 5.94,5.9 Z"),
                            Stretch = Stretch.Uniform
                        }
                    }
                },
            }
        };

        // The returned control is the outer button, whose content is the three-column grid.
        return root;
    }

    /// <summary>
    /// Returns the container that holds the rows produced by CreateEntityRow.
    /// </summary>
    private Control CreateEntityItemsPanel()
    {
        // A fully transparent brush, rather than no background, makes the empty areas of the panel
        // hit-testable, so pointer events there still reach it.
        // The rows stand one under the other.
        return new StackPanel
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
    }
}
