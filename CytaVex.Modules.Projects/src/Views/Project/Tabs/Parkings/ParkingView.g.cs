namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using cytaVex.apps.MVVM.Converters;
    using cytaVex.apps.MVVM.Extensions;
    using cytaVex.Projects;
    
    
    /// <summary>
    /// ParkingView
    /// </summary>
    public partial class ParkingView {
        
        private partial class LayoutFactory {
            
            public static object CreateEqualityConverter(IServiceProvider serviceProvider) {
                return new EqualityConverter();
            }
            
            public static object CreateCurrencyConverter(IServiceProvider serviceProvider) {
                return new CurrencyConverter();
            }
            
            public static object CreateDateTimeToStringConverter(IServiceProvider serviceProvider) {
                return new DateTimeToStringConverter();
            }
            
            public static object CreateCulturedNumberConverter(IServiceProvider serviceProvider) {
                return new CulturedNumberConverter();
            }
            
            public static object CreateAndOrConverter(IServiceProvider serviceProvider) {
                return new AndOrConverter();
            }
            
            public static object CreateStatusItemsPanel(IServiceProvider serviceProvider) {
                StackPanel panel = new StackPanel();
                panel.SetValue(StackPanel.SpacingProperty, 0.0, BindingPriority.Template);
                return panel;
            }
            
            public static object CreateStatusButton(IServiceProvider serviceProvider) {
                IValueConverter equalityConverter = FindEqualityConverter(serviceProvider);
                
                Button button = new Button();
                button.Classes.Add("NoScale");
                button.Classes.Add("NoPadding");
                button.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
                button.Width = 100.0;
                button.Background = new ImmutableSolidColorBrush(16777215u);
                button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand") {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {
                        AncestorType = typeof(UserControl)
                    }
                }, null);
                button.Bind(Button.CommandParameterProperty, new Binding(), null);
                
                Border border = new Border();
                button.Content = border;
                border.HorizontalAlignment = HorizontalAlignment.Stretch;
                border.VerticalAlignment = VerticalAlignment.Center;
                border.Height = 27.0;
                BindStatusClass(border, "IsAll", Status.Available, equalityConverter);
                BindStatusClass(border, "IsAvailable", Status.Pending, equalityConverter);
                BindStatusClass(border, "IsBooked", Status.Booked, equalityConverter);
                BindStatusClass(border, "IsSold", Status.Sold, equalityConverter);
                
                StackPanel stackPanel = new StackPanel();
                border.Child = stackPanel;
                stackPanel.Orientation = Orientation.Horizontal;
                stackPanel.Margin = new Thickness(12.0, 0.0, 12.0, 0.0);
                
                Border dot = new Border();
                stackPanel.Children.Add(dot);
                dot.Height = 7.0;
                dot.Width = 7.0;
                dot.Opacity = 0.9;
                dot.VerticalAlignment = VerticalAlignment.Center;
                dot.CornerRadius = new CornerRadius(100.0, 100.0, 100.0, 100.0);
                dot.Margin = new Thickness(0.0, 0.0, 7.0, 0.0);
                BindStatusClass(dot, "IsAllForDot", Status.Available, equalityConverter);
                BindStatusClass(dot, "IsAvailableForDot", Status.Pending, equalityConverter);
                BindStatusClass(dot, "IsBookedForDot", Status.Booked, equalityConverter);
                BindStatusClass(dot, "IsSoldForDot", Status.Sold, equalityConverter);
                
                TextBlock textBlock = new TextBlock();
                stackPanel.Children.Add(textBlock);
                textBlock.FontSize = 13.0;
                textBlock.FontWeight = FontWeight.SemiBold;
                textBlock.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                object text = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
                if (text is IBinding textBinding) {
                    textBlock.Bind(TextBlock.TextProperty, textBinding, null);
                }
                else {
                    textBlock.Text = text as string;
                }
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                
                return button;
            }
            
            public static object CreateItemsPanel(IServiceProvider serviceProvider) {
                StackPanel panel = new StackPanel();
                panel.SetValue(StackPanel.SpacingProperty, 0.0, BindingPriority.Template);
                return panel;
            }
            
            private static void BindStatusClass(StyledElement element, string className, Status status, IValueConverter converter) {
                Binding binding = new Binding(".") {
                    Converter = converter,
                    ConverterParameter = status
                };
                element.BindClass(className, binding, null);
            }
            
            private static IValueConverter FindEqualityConverter(IServiceProvider serviceProvider) {
                IRootObjectProvider rootProvider = serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
                ParkingView root = rootProvider?.RootObject as ParkingView;
                return root?.FindResource("EqualityConverter") as IValueConverter;
            }
        }
    }
}
