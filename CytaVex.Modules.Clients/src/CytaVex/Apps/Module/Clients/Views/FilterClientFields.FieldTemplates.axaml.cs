/*
 * Builds in code the Avalonia controls for the client filter popup: plain stack panels for groups,
 * professions and fields, and one shared row template for groups, professions and tags. Each row
 * is a grid with a clickable border showing the item's Name above a thin separator. Pressing the
 * border runs a command taken from the DataContext of the nearest logical Popup ancestor, passing
 * the row's own data item.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Xaml.Interactivity;
using Avalonia.Xaml.Interactions.Custom;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class FilterClientFields : UserControl
{
    private static class FieldTemplates
    {
        public static Control CreateGroupsPanel()
        {
            return new StackPanel();
        }

        public static Control CreateGroupItem()
        {
            return CreateSelectableItem("DataContext.SelectGroupCommand");
        }

        public static Control CreateProfessionsPanel()
        {
            return new StackPanel();
        }

        public static Control CreateProfessionItem()
        {
            return CreateSelectableItem("DataContext.SelectProfessionCommand");
        }

        public static Control CreateTagItem()
        {
            return CreateSelectableItem("DataContext.SelectTagCommand");
        }

        public static Control CreateFieldsPanel()
        {
            return new StackPanel();
        }

        /// <summary>
        /// popupCommandPath is resolved against the ancestor Popup, so
        /// "DataContext.SelectTagCommand" reads that command from the popup's DataContext, not from
        /// the row item.
        /// </summary>
        private static Control CreateSelectableItem(string popupCommandPath)
        {
            // Fixed row sizes of 45 and 1 give every item the same height, with room for the
            // 1-pixel separator below it.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions("45,1")
            };

            var itemBorder = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetRow(itemBorder, 0);
            itemBorder.Classes.Add("HasBluePointerOver");

            var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
            // The search uses the logical tree because popup content is hosted in its own visual
            // root, so a visual-tree search would not reach the Popup.
            selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding(popupCommandPath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(Popup),
                    Tree = TreeType.Logical
                }
            });
            // A binding with no path yields the row's DataContext, so the command receives the
            // group, profession or tag object behind the row.
            selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, new Binding());
            Interaction.GetBehaviors(itemBorder).Add(selectBehavior);

            var nameText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            // Dynamic resources let margins and brushes follow theme changes after the control is
            // built.
            nameText.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("GapDefaultLeft"));
            nameText.Classes.Add("Body");
            itemBorder.Child = nameText;

            grid.Children.Add(itemBorder);

            var separator = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 1d
            };
            Grid.SetRow(separator, 1);
            separator.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("GapTightX"));
            separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
            separator.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("CornerRadiusControl"));

            grid.Children.Add(separator);

            return grid;
        }
    }
}
