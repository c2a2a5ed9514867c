/*
 * Builds in code the controls for picking a payment status: a panel with no spacing between items,
 * and a button for each bound item that runs ChangeStatusCommand with that item as its parameter.
 * Each button's border and dot get style classes switched by comparing the item with Pending and
 * Paid through the EqualityConverter resource. The label text comes from a localization extension
 * applied to the item. Both builders take the service provider because resource lookup and
 * localization resolve through it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    private partial class StatusTemplates
    {
        public static object BuildStatusPanel(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel();
            // Template priority ranks below a local value, so a value set directly on the panel
            // still overrides this zero spacing.
            panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
            return panel;
        }

        public static object BuildStatusButton(IServiceProvider serviceProvider)
        {
            var button = new Button();
            button.Classes.Add("NoScale");
            button.Classes.Add("NoPadding");
            button.BorderThickness = new Thickness(0, 0, 0, 0);
            button.Width = 100;
            button.Background = new ImmutableSolidColorBrush(16777215u);
            // The search goes up the logical tree to the Popup because content shown in a popup
            // sits under its own visual root, so a visual-tree search would not reach it.
            button.Bind(Button.CommandProperty, new Binding("DataContext.ChangeStatusCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(Popup),
                    Tree = TreeType.Logical
                }
            });
            // An empty Binding passes the item itself, the DataContext, as the command parameter.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var border = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 27
            };
            button.Content = border;
            // The two classes switch independently, so an item equal to neither status gets
            // neither class.
            border.BindClass("IsPending", StatusBinding(serviceProvider, PaymentStatus.Pending), null);
            border.BindClass("IsPaid", StatusBinding(serviceProvider, PaymentStatus.Paid), null);

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(12, 0, 12, 0)
            };
            border.Child = content;

            var dot = new Border
            {
                Height = 7,
                Width = 7,
                Opacity = 0.9,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(100),
                Margin = new Thickness(0, 0, 7, 0)
            };
            content.Children.Add(dot);
            dot.BindClass("IsPendingForDot", StatusBinding(serviceProvider, PaymentStatus.Pending), null);
            dot.BindClass("IsPaidForDot", StatusBinding(serviceProvider, PaymentStatus.Paid), null);

            var label = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0, 0, 0, 0)
            };
            content.Children.Add(label);
            // ProvideValue may return a binding or a plain value, and both cases are handled. A
            // non-string value gives null text.
            var text = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
            if (text is IBinding textBinding)
                label.Bind(TextBlock.TextProperty, textBinding);
            else
                label.Text = text as string;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextAlignment = TextAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Center;

            return button;
        }

        /// <summary>
        /// Binding "." compares the whole DataContext with the given status. For an item equal to
        /// Paid, the Paid binding yields true and the Pending binding yields false.
        /// </summary>
        private static Binding StatusBinding(IServiceProvider serviceProvider, PaymentStatus status)
        {
            return new Binding(".")
            {
                Converter = (IValueConverter)new StaticResourceExtension("EqualityConverter").ProvideValue(serviceProvider),
                ConverterParameter = status
            };
        }
    }
}
