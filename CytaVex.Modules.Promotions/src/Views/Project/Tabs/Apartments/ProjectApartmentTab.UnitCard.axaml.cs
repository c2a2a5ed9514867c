/*
 * Builds two parts of the apartment tab's visual tree in code: a clickable unit card and an area
 * label. Both take their values from the data context they inherit, normally a single unit item.
 * The card shows name, type with size, and client name, and its colours follow the unit's Status
 * through one converter resource. Clicking it runs a command taken from the enclosing
 * UserControl's data context. Resources are looked up with FindResource when each method runs, so
 * they must be reachable from this control at that time.
 */
#pragma warning disable 1591

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments {
    using System;
    using Avalonia;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Controls;
    using Avalonia.Layout;
    using Avalonia.Media;
    
    
    public partial class ProjectApartmentTab : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview.OverviewTabViewModel> {
        
        private Button BuildUnitCard() {
            var button = new Button();
            button.Classes.Add("UnitCard");
            // The binding climbs to the nearest UserControl ancestor, so the command comes from
            // the tab's view model rather than from the unit item that is the card's own data
            // context.
            button.Bind(Button.CommandProperty, new Binding("DataContext.OpenUnitCommand") {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {
                    AncestorType = typeof(UserControl)
                }
            });
            // An empty path binds the whole data context, so the command receives the unit item
            // itself.
            button.Bind(Button.CommandParameterProperty, new Binding());
            button.Bind(Button.BackgroundProperty, new Binding("Status") {
                Converter = this.FindResource("StatusBrushConverter") as IValueConverter
            });
            // The same converter with the "Foreground" parameter yields the border and text brush,
            // while the parameterless call above yields the background.
            button.Bind(Button.BorderBrushProperty, new Binding("Status") {
                Converter = this.FindResource("StatusBrushConverter") as IValueConverter,
                ConverterParameter = "Foreground"
            });

            var panel = new StackPanel();
            button.Content = panel;
            // Spacing is set only when the resource exists and is a double; otherwise the panel
            // keeps its default spacing.
            if (this.FindResource("GapTight") is double gap) {
                panel.Spacing = gap;
            }

            var nameText = new TextBlock();
            panel.Children.Add(nameText);
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            nameText.Classes.Add("BodyStrong");
            nameText.Bind(TextBlock.ForegroundProperty, new Binding("Status") {
                Converter = this.FindResource("StatusBrushConverter") as IValueConverter,
                ConverterParameter = "Foreground"
            });

            var typeText = new TextBlock();
            panel.Children.Add(typeText);
            typeText.Classes.Add("Micro");
            // A type named Studio with Size 42 renders as "Studio · 42 m²".
            var typeBinding = new MultiBinding {
                StringFormat = "{0} · {1} m²"
            };
            typeBinding.Bindings.Add(new Binding("ApartmentType.Name"));
            typeBinding.Bindings.Add(new Binding("Size"));
            typeText.Bind(TextBlock.TextProperty, typeBinding);

            var clientText = new TextBlock();
            panel.Children.Add(clientText);
            clientText.Bind(TextBlock.TextProperty, new Binding("ClientName"));
            clientText.Classes.Add("Micro");
            clientText.TextTrimming = TextTrimming.CharacterEllipsis;
            // The client line is visible only when the converter judges ClientName meaningful.
            clientText.Bind(TextBlock.IsVisibleProperty, new Binding("ClientName") {
                Converter = this.FindResource("MeaningfulTextConverter") as IValueConverter
            });

            return button;
        }

        private TextBlock BuildAreaText() {
            var areaText = new TextBlock();
            areaText.Classes.Add("AreaTextBoxInMeterSquare");
            areaText.VerticalAlignment = VerticalAlignment.Center;
            areaText.HorizontalAlignment = HorizontalAlignment.Left;
            // A MultiBinding with a single child is used so that StringFormat applies: a Size of
            // 60 shows "60 m²".
            var areaBinding = new MultiBinding {
                StringFormat = "{0} m²"
            };
            areaBinding.Bindings.Add(new Binding("Size"));
            areaText.Bind(TextBlock.TextProperty, areaBinding);
            return areaText;
        }
    }
}
#pragma warning restore 1591
