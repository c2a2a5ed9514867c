/*
 * Builds in code the view for one selectable option: a 36-pixel row holding a label and a 1-pixel
 * row holding a separator line. The bindings read Name, IsSelected and SelectCommand from whatever
 * data context the returned grid receives. Pressing the pointer on the option runs SelectCommand.
 * Margins and corner radius come from resources only when these are found with the right type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;

namespace CytaVex.Modules.Promotions.Views.ProjectsList
{
    public partial class AdvancedProjectSearchTab : UserControl
    {
        private Control BuildSelectableOptionItem()
        {
            // Row 0 holds the option at a fixed 36 pixels, and row 1 holds the separator at 1
            // pixel.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(36d, GridUnitType.Pixel)),
                    new RowDefinition(new GridLength(1d, GridUnitType.Pixel))
                }
            };

            var option = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            grid.Children.Add(option);
            Grid.SetRow(option, 0);
            // The two classes follow opposite values of IsSelected, so styles can target either
            // the selected or the unselected state.
            option.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
            option.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

            // The behavior sits on the option border, so a press anywhere in its 36-pixel row runs
            // the bound SelectCommand.
            var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
            selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
            Interaction.GetBehaviors(option).Add(selectBehavior);

            var label = new TextBlock();
            option.Child = label;
            label.Classes.Add("Field");
            label.Classes.Add("ComboboxText");
            label.Bind(TextBlock.TextProperty, new Binding("Name"));
            // If the resource is missing or is not a Thickness, the label keeps its default
            // margin.
            if (this.TryFindResource("GapComfortableLeft", out var labelMargin) && labelMargin is Thickness labelThickness)
            {
                label.Margin = labelThickness;
            }

            var separator = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            grid.Children.Add(separator);
            Grid.SetRow(separator, 1);
            if (this.TryFindResource("GapTightX", out var separatorMargin) && separatorMargin is Thickness separatorThickness)
            {
                separator.Margin = separatorThickness;
            }
            // Binding to the resource observable, rather than reading the brush once, lets the
            // background follow later changes to that resource.
            separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
            // This matches the 1-pixel height of row 1.
            separator.Height = 1d;
            if (this.TryFindResource("CornerRadiusControl", out var cornerRadius) && cornerRadius is CornerRadius separatorCornerRadius)
            {
                separator.CornerRadius = separatorCornerRadius;
            }

            // The grid has no data context of its own here, so every binding resolves against the
            // context it gets later.
            return grid;
        }
    }
}
