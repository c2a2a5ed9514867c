/*
 * Builds the page's option and row-cell controls in code rather than markup, with each method
 * returning a fresh control that binds by property name to whatever data context it receives.
 * Status and severity options share one localized-text builder. Row cells bind to row properties
 * such as Number, Description and the severity keys. Brushes, converters and spacing come from
 * resources looked up on this page, so those resources must be reachable whenever a builder runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views
{
    public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
    {
        private Control BuildStatusOptionText()
        {
            return CreateLocalizedText();
        }

        private Control BuildSeverityOptionText()
        {
            return CreateLocalizedText();
        }

        private static TextBlock CreateLocalizedText()
        {
            var text = new TextBlock();
            // The empty Binding points at the data context itself, so the localized value is
            // derived from the whole option item.
            var localized = new LanguageLocalizeExtension(new Binding()).ProvideValue(null);
            // A binding result keeps the text live as the item changes. Anything else is set once,
            // and a result that is neither a binding nor a string leaves Text null.
            if (localized is IBinding binding)
            {
                text.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                text.Text = localized as string;
            }
            return text;
        }

        private Control BuildNumberCell()
        {
            var text = new TextBlock();
            text.Classes.Add("RowTitle");
            text.Bind(TextBlock.TextProperty, new Binding("Number"));
            return text;
        }

        private Control BuildSeverityChip()
        {
            var chip = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };
            chip.Classes.Add("Chip");
            // If the KeyToBrush resource is missing or is not an IValueConverter, the converter is
            // null and the raw key is bound unconverted. The same applies to the foreground below.
            chip.Bind(Border.BackgroundProperty, new Binding("SeverityBgKey")
            {
                Converter = this.FindResource("KeyToBrush") as IValueConverter
            });

            var label = new TextBlock();
            chip.Child = label;
            label.Bind(TextBlock.ForegroundProperty, new Binding("SeverityFgKey")
            {
                Converter = this.FindResource("KeyToBrush") as IValueConverter
            });
            label.Bind(TextBlock.TextProperty, new Binding("SeverityLabel"));
            return chip;
        }

        private Control BuildDescriptionCell()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Description"));
            // The tooltip repeats the description so the full text can still be read when the cell
            // is narrow.
            text.Bind(ToolTip.TipProperty, new Binding("Description"));
            return text;
        }

        private Control BuildScheduleCell()
        {
            var panel = new StackPanel();
            // The spacing is applied only when the resource is a double; otherwise the panel keeps
            // its default spacing.
            if (this.FindResource("GapTight") is double gap)
            {
                panel.Spacing = gap;
            }
            panel.VerticalAlignment = VerticalAlignment.Center;

            var planned = new TextBlock();
            panel.Children.Add(planned);
            planned.Classes.Add("Micro");
            // Each line hides itself when its flag is false, so a row with neither a planned date
            // nor an assignee shows an empty panel.
            planned.Bind(Visual.IsVisibleProperty, new Binding("HasPlannedDate"));
            planned.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SaturatedBlueBrush"));
            planned.Bind(TextBlock.TextProperty, new Binding("PlannedText"));

            var assignee = new TextBlock();
            panel.Children.Add(assignee);
            assignee.Classes.Add("Micro");
            assignee.Bind(Visual.IsVisibleProperty, new Binding("HasAssignee"));
            assignee.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SaturatedBlueBrush"));
            assignee.Bind(TextBlock.TextProperty, new Binding("AssigneeText"));
            return panel;
        }

        private Control BuildAgeCell()
        {
            var text = new TextBlock();
            text.Classes.Add("Micro");
            // The age is shown only while the item is open.
            text.Bind(Visual.IsVisibleProperty, new Binding("IsOpen"));
            text.Bind(TextBlock.TextProperty, new Binding("AgeText"));
            return text;
        }
    }
}
