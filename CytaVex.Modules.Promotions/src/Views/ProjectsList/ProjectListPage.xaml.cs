/*
 * Builds the parts of one project list row in code: a name and address stack, a currency-formatted
 * total, a status chip, and a progress bar with its percentage. Each builder makes a context from
 * the service provider, binds its controls to property paths on the row's data context, and
 * returns the root control as object. Resource lookups go through ProvideStaticResource, which
 * sets the context's target property just for one lookup and then clears it. The chip toggles
 * classes from the project status, and styles keyed on those classes set its brushes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CompiledAvaloniaXaml;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList
{
    public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
    {
        private partial class XamlClosure_30
        {
            // Name and address of a project row.
            public static object Build_5(IServiceProvider serviceProvider)
            {
                // The context is handed to every resource and markup lookup below, which read and
                // write its target property.
                var context = CreateContext(serviceProvider);
                var panel = new StackPanel();
                // Passing the Spacing property as the target tells the lookup which property the
                // GapTight value will fill.
                panel.SetValue(StackPanel.SpacingProperty, ProvideStaticResource(context, "GapTight", StackPanel.SpacingProperty));
                panel.VerticalAlignment = VerticalAlignment.Center;

                var title = new TextBlock();
                panel.Children.Add(title);
                title.Classes.Add("RowTitle");
                title.Bind(TextBlock.TextProperty, new Binding("Name"));
                // Long names are cut with a character ellipsis so one row keeps a single line
                // instead of wrapping or spilling.
                title.TextTrimming = TextTrimming.CharacterEllipsis;

                var address = new TextBlock();
                panel.Children.Add(address);
                address.Classes.Add("RowMeta");
                address.Bind(TextBlock.TextProperty, new Binding("Address"));
                address.TextTrimming = TextTrimming.CharacterEllipsis;

                return panel;
            }

            // Overall total of a project row.
            public static object Build_6(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var total = new TextBlock();
                total.FontWeight = FontWeight.SemiBold;
                // The lookup uses a null target because the resource is used as a converter
                // object, not as a property value.
                total.Bind(TextBlock.TextProperty, new Binding("OverAllTotal")
                {
                    Converter = (IValueConverter)ProvideStaticResource(context, "CurrencyConverter", null)
                });
                return total;
            }

            // Status chip of a project row.
            public static object Build_7(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var chip = new Border();
                chip.Classes.Add("Chip");

                // Each call adds the class only while the converter reports CurrentProjectStatus
                // equal to the given status parameter.
                BindStatusClass(context, chip, "InProgress", ProjectStatus.InProgress);
                BindStatusClass(context, chip, "IsCompleted", ProjectStatus.IsCompleted);
                BindStatusClass(context, chip, "IsRetarded", ProjectStatus.IsRetarded);
                BindStatusClass(context, chip, "IsArchived", ProjectStatus.IsArchived);

                // Styles live in the chip's own collection, and dynamic resource setters let the
                // brushes follow later resource changes.
                chip.Styles.Add(CreateStatusStyle("InProgress", "BlueBackgroundBrush", "BlueBrush"));
                chip.Styles.Add(CreateStatusStyle("IsArchived", "GrayBackgroundBrush2", "GrayBrush"));

                var statusText = new TextBlock();
                chip.Child = statusText;
                // Same set, provide and clear pattern as ProvideStaticResource, so the target
                // property does not leak into later lookups.
                context.ProvideTargetProperty = TextBlock.TextProperty;
                var localized = new LanguageLocalizeExtension(new Binding("CurrentProjectStatus")).ProvideValue(context);
                context.ProvideTargetProperty = null;
                // A binding result keeps the text in step with status changes; otherwise the text
                // is set once, and a result that is not a string leaves it null.
                if (localized is IBinding localizedBinding)
                    statusText.Bind(TextBlock.TextProperty, localizedBinding);
                else
                    statusText.Text = localized as string;

                return chip;
            }

            // Progress bar and percentage of a project row.
            public static object Build_8(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var grid = new Grid();
                // The bar takes whatever width the fixed 40 pixel percentage column leaves, so 240
                // pixels of space gives the bar 200.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(40, GridUnitType.Pixel))
                };
                grid.SetValue(Layoutable.MarginProperty, ProvideStaticResource(context, "GapGroupRight", Layoutable.MarginProperty));
                grid.VerticalAlignment = VerticalAlignment.Center;

                var progressBar = new ProgressBar();
                grid.Children.Add(progressBar);
                Grid.SetColumn(progressBar, 0);
                progressBar.Height = 5;
                progressBar.VerticalAlignment = VerticalAlignment.Center;
                progressBar.HorizontalAlignment = HorizontalAlignment.Stretch;
                // With the default minimum of 0, a Progress of 45 fills 45 percent of the bar, the
                // same number the text beside it shows.
                progressBar.Maximum = 100;
                progressBar.Bind(ProgressBar.ValueProperty, new Binding("Progress"));

                var percentage = new TextBlock();
                grid.Children.Add(percentage);
                Grid.SetColumn(percentage, 1);
                percentage.Classes.Add("RowMeta");
                percentage.SetValue(Layoutable.MarginProperty, ProvideStaticResource(context, "GapDefaultLeft", Layoutable.MarginProperty));
                percentage.TextAlignment = TextAlignment.Right;
                // The format appends a spaced percent sign, so a Progress of 45 reads "45 %".
                percentage.Bind(TextBlock.TextProperty, new Binding("Progress") { StringFormat = "{0} %" });

                return grid;
            }

            /// <summary>
            /// Sets the target before the StaticResource lookup and resets it to null after, so
            /// each lookup sees only its own target; callers with no property pass null.
            /// </summary>
            private static object ProvideStaticResource(XamlIlContext.Context<ProjectListPage> context, object key, object targetProperty)
            {
                context.ProvideTargetProperty = targetProperty;
                var value = new StaticResourceExtension(key).ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            private static void BindStatusClass(XamlIlContext.Context<ProjectListPage> context, Border chip, string className, ProjectStatus status)
            {
                var binding = new Binding("CurrentProjectStatus")
                {
                    Converter = (IValueConverter)ProvideStaticResource(context, "EqualityConverter", null),
                    ConverterParameter = status
                };
                // BindClass adds or removes the named class as the converted binding value
                // changes.
                chip.BindClass(className, binding, null);
            }

            private static Style CreateStatusStyle(string className, string backgroundKey, string foregroundKey)
            {
                // The selector matches Border controls carrying the class, so the setters take
                // effect only while that status class is on the chip.
                var style = new Style(x => x.OfType<Border>().Class(className));
                style.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension(backgroundKey)));
                style.Setters.Add(new Setter(TextElement.ForegroundProperty, new DynamicResourceExtension(foregroundKey)));
                return style;
            }
        }
    }
}
