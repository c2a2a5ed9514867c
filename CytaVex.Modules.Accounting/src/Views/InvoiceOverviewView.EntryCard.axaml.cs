/*
 * Builds in code the card for one journal entry of the invoice overview. The card is a bordered
 * panel holding three rows: a header with date, journal chip, description and total;
 * Account/Debit/Credit captions; and a list of entry lines built by BuildEntryLine. All shown
 * texts are bindings on the card's data context, which must supply DateText, JournalLabel,
 * Description, TotalText and Lines. Layout values are copied once from application resources
 * through SetStaticResource, and captions come from SetLocalizedText.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Accounting.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Splat;

namespace CytaVex.Modules.Accounting.Views
{
    public partial class InvoiceOverviewView : ReactiveUserControl<InvoiceOverviewViewModel>
    {
        private static Control BuildEntryCard()
        {
            var card = new Border();
            // If the application or the key is missing, SetStaticResource leaves the property at
            // its default rather than failing.
            SetStaticResource(card, Border.CornerRadiusProperty, "CornerRadiusControl");
            SetStaticResource(card, Decorator.PaddingProperty, "PaddingSnug");
            SetStaticResource(card, Layoutable.MarginProperty, "GapTightBottom");
            // The border brush is a dynamic resource, so it follows theme changes; the values set
            // through SetStaticResource are copied once and do not.
            card[!Border.BorderBrushProperty] = new DynamicResourceExtension("DefaultBorderBrush");
            SetStaticResource(card, Border.BorderThicknessProperty, "BorderThin");

            var content = new StackPanel();
            SetStaticResource(content, StackPanel.SpacingProperty, "GapDefault");
            card.Child = content;

            // The date and chip columns size to their content, the description takes the remaining
            // width, and the total sizes to its own text at the right edge.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto")
            };
            SetStaticResource(header, Grid.ColumnSpacingProperty, "GapDefault");
            content.Children.Add(header);

            var date = new TextBlock();
            Grid.SetColumn(date, 0);
            date.Classes.Add("BodyStrong");
            date[!TextBlock.TextProperty] = new Binding("DateText");
            header.Children.Add(date);

            var journalChip = new Border();
            Grid.SetColumn(journalChip, 1);
            journalChip.Classes.Add("Chip");
            journalChip.Classes.Add("ChipInfo");
            var journal = new TextBlock();
            journal.Classes.Add("Micro");
            journal[!TextBlock.TextProperty] = new Binding("JournalLabel");
            journalChip.Child = journal;
            header.Children.Add(journalChip);

            // The description sits in the star column, so long text is cut with an ellipsis
            // instead of pushing the total out of view.
            var description = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(description, 2);
            description.Classes.Add("Meta");
            description[!TextBlock.TextProperty] = new Binding("Description");
            header.Children.Add(description);

            var total = new TextBlock();
            Grid.SetColumn(total, 3);
            total.Classes.Add("BodyStrong");
            total[!TextBlock.TextProperty] = new Binding("TotalText");
            header.Children.Add(total);

            // The debit and credit captions get fixed 140-wide columns, and the account caption
            // gets the rest.
            var columns = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,140,140")
            };
            content.Children.Add(columns);

            var accountHeader = new TextBlock();
            Grid.SetColumn(accountHeader, 0);
            accountHeader.Classes.Add("Micro");
            SetLocalizedText(accountHeader, "Account");
            columns.Children.Add(accountHeader);

            var debitHeader = new TextBlock { TextAlignment = TextAlignment.Right };
            Grid.SetColumn(debitHeader, 1);
            debitHeader.Classes.Add("Micro");
            SetLocalizedText(debitHeader, "Debit");
            columns.Children.Add(debitHeader);

            var creditHeader = new TextBlock { TextAlignment = TextAlignment.Right };
            Grid.SetColumn(creditHeader, 2);
            creditHeader.Classes.Add("Micro");
            SetLocalizedText(creditHeader, "Credit");
            columns.Children.Add(creditHeader);

            var lines = new ItemsControl();
            lines[!ItemsControl.ItemsSourceProperty] = new Binding("Lines");
            // The template ignores both of its arguments; the templated item, an
            // InvoiceEntryLineRow, becomes the data context of the control that BuildEntryLine
            // returns.
            lines.ItemTemplate = new FuncDataTemplate<InvoiceEntryLineRow>((_, _) => BuildEntryLine());
            content.Children.Add(lines);

            return card;
        }

        private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            var app = Avalonia.Application.Current;
            // The lookup uses the theme variant that is active when the card is built, and the
            // value stays fixed after that.
            if (app != null && app.TryGetResource(key, app.ActualThemeVariant, out var value))
            {
                target.SetValue(property, value);
            }
        }

        private static void SetLocalizedText(TextBlock target, string key)
        {
            var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
            // A binding result is bound so the caption can stay live; any other result is stored
            // once as text, and null gives null text.
            if (value is IBinding binding)
            {
                target.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                target.Text = value?.ToString();
            }
        }
    }
}
