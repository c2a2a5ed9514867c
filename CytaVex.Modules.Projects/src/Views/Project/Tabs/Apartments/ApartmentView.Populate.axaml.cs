/*
 * Builds, on request, the resource converters, the zero-spacing item panels and the status-filter
 * button used by ApartmentView. Each Build method takes a service provider and returns a new
 * object. The button wraps a bordered row holding a small dot and a localized label. Status
 * classes on the border and the dot are switched by bindings that pass the current item and one
 * status value to a single shared converter. The button's command is looked up on the nearest
 * UserControl ancestor, with the item itself as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Converters;
using cytaVex.apps.MVVM.Extensions;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments {
    public partial class ApartmentView : ReactiveUserControl<ViewModels.Project.Tabs.Apartments.ApartmentViewModel>
    {
        private static void PopulateTrampoline(ApartmentView target)
        {
            // When ow is set it handles the target alone and the fallback below is skipped.
            if (ow != null)
            {
                ow(target);
                return;
            }
            // Fallback: ox receives the target and a root service provider created from null.
            ox(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), target);
        }

        private partial class XamlClosure_3
        {
            /// <summary>
            /// Build_1 to Build_5 each return a new converter instance per call, so no converter
            /// state is shared between callers.
            /// </summary>
            public static object Build_1(IServiceProvider serviceProvider)
            {
                return new EqualityConverter();
            }

            public static object Build_2(IServiceProvider serviceProvider)
            {
                return new CurrencyConverter();
            }

            public static object Build_3(IServiceProvider serviceProvider)
            {
                return new DateTimeToStringConverter();
            }

            public static object Build_4(IServiceProvider serviceProvider)
            {
                return new CulturedNumberConverter();
            }

            public static object Build_5(IServiceProvider serviceProvider)
            {
                return new AndOrConverter();
            }

            public static object Build_6(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                panel.BeginInit();
                // Template priority lets a locally set Spacing on the same panel override this
                // zero.
                panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
                panel.EndInit();
                return panel;
            }

            public static object Build_7(IServiceProvider serviceProvider)
            {
                // One converter instance serves all eight status-class bindings below.
                var equalityConverter = new EqualityConverter();

                var button = new Button();
                button.BeginInit();
                button.Classes.Add("NoScale");
                button.Classes.Add("NoPadding");
                button.BorderThickness = new Thickness(0, 0, 0, 0);
                button.Width = 100.0;
                button.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                // The command is taken from the DataContext of the enclosing UserControl, not from
                // the item, so every button in the list calls the same SelectStatusCommand.
                button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                // An empty Binding passes the item's own DataContext, the status entry, as the
                // command parameter.
                button.Bind(Button.CommandParameterProperty, new Binding());

                var border = new Border();
                border.BeginInit();
                button.Content = border;
                border.HorizontalAlignment = HorizontalAlignment.Stretch;
                border.VerticalAlignment = VerticalAlignment.Center;
                border.Height = 27.0;
                // Four classes for four statuses; whether each is on depends only on the
                // converter's result for the item against that status.
                BindStatusClass(border, "IsAll", global::cytaVex.Projects.Status.All, equalityConverter);
                BindStatusClass(border, "IsAvailable", global::cytaVex.Projects.Status.Available, equalityConverter);
                BindStatusClass(border, "IsBooked", global::cytaVex.Projects.Status.Booked, equalityConverter);
                BindStatusClass(border, "IsSold", global::cytaVex.Projects.Status.Sold, equalityConverter);

                var panel = new StackPanel();
                panel.BeginInit();
                border.Child = panel;
                panel.Orientation = Orientation.Horizontal;
                panel.Margin = new Thickness(12, 0, 12, 0);

                // The dot, 7 by 7 with a large corner radius, gets its own "ForDot" classes so it
                // can be styled apart from the border behind it.
                var dot = new Border();
                dot.BeginInit();
                panel.Children.Add(dot);
                dot.Height = 7.0;
                dot.Width = 7.0;
                dot.Opacity = 0.9;
                dot.VerticalAlignment = VerticalAlignment.Center;
                dot.CornerRadius = new CornerRadius(100, 100, 100, 100);
                dot.Margin = new Thickness(0, 0, 7, 0);
                BindStatusClass(dot, "IsAllForDot", global::cytaVex.Projects.Status.All, equalityConverter);
                BindStatusClass(dot, "IsAvailableForDot", global::cytaVex.Projects.Status.Available, equalityConverter);
                BindStatusClass(dot, "IsBookedForDot", global::cytaVex.Projects.Status.Booked, equalityConverter);
                BindStatusClass(dot, "IsSoldForDot", global::cytaVex.Projects.Status.Sold, equalityConverter);
                dot.EndInit();

                var label = new TextBlock();
                label.BeginInit();
                panel.Children.Add(label);
                label.FontSize = 13.0;
                label.FontWeight = FontWeight.SemiBold;
                label.Margin = new Thickness(0, 0, 0, 0);
                // The extension may hand back either a binding or a final value, so both outcomes
                // are handled.
                var text = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
                if (text is IBinding textBinding)
                {
                    label.Bind(TextBlock.TextProperty, textBinding);
                }
                else
                {
                    // A value that is not a string leaves Text null.
                    label.Text = text as string;
                }
                label.VerticalAlignment = VerticalAlignment.Center;
                label.TextAlignment = TextAlignment.Center;
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.EndInit();

                // EndInit runs innermost first, closing each BeginInit in reverse order of
                // opening.
                panel.EndInit();
                border.EndInit();
                button.EndInit();
                return button;
            }

            public static object Build_8(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                panel.BeginInit();
                panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
                panel.EndInit();
                return panel;
            }

            /// <summary>
            /// BindClass adds className while the binding yields true and removes it otherwise; "."
            /// feeds the whole DataContext to the converter, with status as its parameter.
            /// </summary>
            private static void BindStatusClass(StyledElement element, string className, global::cytaVex.Projects.Status status, IValueConverter converter)
            {
                element.BindClass(className, new Binding(".")
                {
                    Converter = converter,
                    ConverterParameter = status
                }, null);
            }
        }
    }
}
