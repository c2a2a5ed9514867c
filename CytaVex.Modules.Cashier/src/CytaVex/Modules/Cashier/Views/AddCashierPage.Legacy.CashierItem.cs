/*
 * Builds in code one list row: a 45-pixel band showing a bound Name, highlighted while the pointer
 * is over it, with two icon buttons on the right, and a 1-pixel divider beneath. Pressing the name
 * area runs SelectCommand, and the buttons run EditCommand and DeleteCommand. All three take the
 * DataContext of the element named "AddCashierWindow" as their parameter. The command and Name
 * bindings have no source of their own, so they resolve against whatever DataContext the returned
 * control inherits. The icon geometries are looked up from resources when the method runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Avalonia.Xaml.Interactions.Custom;
using cytaVex.Modules.Cashier.ViewModels;

namespace cytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    /// <summary>
    /// Returns a new, unparented control tree on each call, so every row gets its own instances; an
    /// Avalonia control can have only one parent, so one result cannot be shared between rows.
    /// </summary>
    private Control BuildCashierItem()
    {
        // The outer grid stacks the interactive band in row 0 and the divider in row 1, giving
        // each row a fixed total height of 46 pixels.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions()
            {
                new RowDefinition
                {
                    // The fixed 45-pixel height, together with the centred vertical alignment of
                    // the text and buttons, keeps them on one line regardless of font metrics.
                    Height = new GridLength(45)
                },
                new RowDefinition()
                {
                    Height = new GridLength(1)
                }
            },
            Children =
            {
                new Border
                {
                    // This Border stretches over the whole band so that the hover style below
                    // covers the full row, not just the text.
                    [Grid.RowProperty] = 0,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Styles =
                    {
                        new Style( 
                            x => x.OfType<Border>())
                        {
                            // Brush values are ARGB, so 0x00FFFFFF has alpha 0 and is fully
                            // transparent. A transparent brush, unlike no brush, still takes
                            // pointer hits, which lets the :pointerover state trigger anywhere in
                            // the band.
                            Setters =
                            {
                                new Setter
                                {
                                    // The base style and the :pointerover style target the same
                                    // property. The pseudo-class selector is more specific, so it
                                    // wins while the pointer is over the band and the base value
                                    // returns when it leaves.
                                    Property =Border.BackgroundProperty,
                                    Value = new ImmutableSolidColorBrush(0x00FFFFFF),
                                }
                            }
                        },
                        new Style(
                            x => x.OfType<Border>().Class(":pointerover"))
                        {
                            Setters =
                            {
                                new Setter
                                {
                                    // Alpha 0x33 makes this hover tint partly see-through over
                                    // whatever is behind the row.
                                    Property = Border.BackgroundProperty,
                                    Value = new ImmutableSolidColorBrush(0x331794E0),
                                }
                            }
                        }
                    },
                    Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions()
                        {
                            new ColumnDefinition()
                            {
                                // The star column takes whatever width the auto column leaves. For
                                // example, in a 300-pixel row whose button panel needs 50 pixels
                                // plus its 10-pixel right margin, the name area gets 240 pixels.
                                Width = new GridLength(1, GridUnitType.Star)
                            },
                            new ColumnDefinition()
                            {
                                Width = new GridLength(0, GridUnitType.Auto)
                            }
                        },
                        Children =
                        {
                            new Border
                            {
                                // The transparent background makes the whole name cell
                                // hit-testable, so a press on empty space beside the text still
                                // fires the behavior.
                                [Grid.ColumnProperty] = 0,
                                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                                VerticalAlignment = VerticalAlignment.Stretch,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                [Interaction.BehaviorsProperty] = new BehaviorCollection()
                                {
                                    new ExecuteCommandOnPointerPressedBehavior
                                    {
                                        // The command comes from the row's inherited DataContext.
                                        // The parameter is instead the DataContext of the element
                                        // named "AddCashierWindow", resolved through the name
                                        // scope; if no such element is found, the parameter stays
                                        // unset.
                                        [!ExecuteCommandOnPointerPressedBehavior.CommandProperty] = new Binding("SelectCommand"),
                                        [!ExecuteCommandOnPointerPressedBehavior.CommandParameterProperty] = new Binding("DataContext"){ElementName = "AddCashierWindow"}
                                    }
                                },
                                Child = new TextBlock
                                {
                                    Margin = new Thickness(10, 0, 0, 0),
                                    FontSize = 15.0,
                                    FontWeight = FontWeight.Medium,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    [!TextBlock.TextProperty] = new Binding("Name")
                                }
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                Margin = new Thickness(0, 0, 10, 0),
                                Orientation = Orientation.Horizontal,
                                Spacing = 14,
                                VerticalAlignment = VerticalAlignment.Center,
                                Children =
                                {
                                    new Button()
                                    {
                                        // Zero padding and a transparent background leave only the
                                        // 14-pixel-high icon visible. The cast of the resource
                                        // throws if the found object is not a Geometry, while a
                                        // missing resource yields a null Data and an empty icon.
                                        Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                                        [!Button.CommandProperty] = new Binding("EditCommand"),
                                        Padding = new Thickness(0,0,0,0),
                                        [!Button.CommandParameterProperty] = new Binding("DataContext"){ElementName = "AddCashierWindow"},
                                        Content = new Viewbox
                                        {
                                            Height = 14.0,
                                            Child = new Path()
                                            {
                                                Data = (Geometry)this.FindResource("EditIcon")!,
                                                Stretch = Stretch.Uniform,
                                                Fill = new ImmutableSolidColorBrush(0xFF1794E0),
                                            }
                                        }
                                    },
                                    new Button()
                                    {
                                        Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                                        Padding = new Thickness(0,0,0,0),
                                        [!Button.CommandProperty] = new Binding("DeleteCommand"),
                                        [!Button.CommandParameterProperty] = new Binding("DataContext"){ElementName = "AddCashierWindow"},
                                        Content = new Viewbox
                                        {
                                            Height = 14.0,
                                            Child = new Path()
                                            {
                                                Data = (Geometry)this.FindResource("TrashBinIcon")!,
                                                Stretch = Stretch.Uniform,
                                                Fill = new ImmutableSolidColorBrush(0xFFF92727),
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                },
                new Border
                {
                    [Grid.RowProperty] = 1,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(3, 0),
                    Background = new ImmutableSolidColorBrush(0xFFE5E7EB),
                    Height = 1,
                    CornerRadius = new CornerRadius(5, 5, 5, 5)
                }
            }
        };
        // The caller owns the returned tree and must supply its DataContext for the bindings to
        // resolve.
        return grid;
    }
}
