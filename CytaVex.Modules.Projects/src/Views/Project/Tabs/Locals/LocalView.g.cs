namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using cytaVex.apps.MVVM.Extensions;
    using cytaVex.Enums;
    using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
    
    
    /// <summary>
    /// LocalView
    /// </summary>
    public partial class LocalView : global::Avalonia.ReactiveUI.ReactiveUserControl<LocalViewModel> {

        private partial class XamlClosure_10 {

            /// <summary>
            /// Items panel of the payment type list.
            /// </summary>
            public static object Build_14(IServiceProvider serviceProvider) {
                var panel = new StackPanel();
                panel.BeginInit();
                panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
                panel.EndInit();
                return panel;
            }

            /// <summary>
            /// Item of the payment type list.
            /// </summary>
            public static object Build_15(IServiceProvider serviceProvider) {
                IBinding PaymentTypeBinding(PaymentType paymentType) =>
                    new ReflectionBindingExtension(".") {
                        Converter = (IValueConverter)new StaticResourceExtension("EqualityConverter").ProvideValue(serviceProvider),
                        ConverterParameter = paymentType
                    }.ProvideValue(serviceProvider);

                var button = new Button();
                button.BeginInit();
                button.Classes.Add("NoScale");
                button.Classes.Add("NoPadding");
                button.BorderThickness = new Thickness(0d, 0d, 0d, 0d);
                button.Width = 100d;
                button.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                button.Bind(Button.CommandProperty, new ReflectionBindingExtension("$parent[Popup].((models:ScheduleLocalModel)DataContext).ChangePaymentTypeCommand").ProvideValue(serviceProvider));
                button.Bind(Button.CommandParameterProperty, new ReflectionBindingExtension().ProvideValue(serviceProvider));

                var border = new Border();
                border.BeginInit();
                button.Content = border;
                border.HorizontalAlignment = HorizontalAlignment.Stretch;
                border.VerticalAlignment = VerticalAlignment.Center;
                border.Height = 27d;
                border.BindClass("IsCash", PaymentTypeBinding(PaymentType.Cash), null);
                border.BindClass("IsCredit", PaymentTypeBinding(PaymentType.Credit), null);
                border.BindClass("IsCheque", PaymentTypeBinding(PaymentType.Cheque), null);
                border.BindClass("IsTransfer", PaymentTypeBinding(PaymentType.Transfer), null);

                var content = new StackPanel();
                content.BeginInit();
                border.Child = content;
                content.Orientation = Orientation.Horizontal;
                content.Margin = new Thickness(12d, 0d, 12d, 0d);

                var dot = new Border();
                dot.BeginInit();
                content.Children.Add(dot);
                dot.Height = 7d;
                dot.Width = 7d;
                dot.Opacity = 0.9;
                dot.VerticalAlignment = VerticalAlignment.Center;
                dot.CornerRadius = new CornerRadius(100d, 100d, 100d, 100d);
                dot.Margin = new Thickness(0d, 0d, 7d, 0d);
                dot.BindClass("IsCashForDot", PaymentTypeBinding(PaymentType.Cash), null);
                dot.BindClass("IsCreditForDot", PaymentTypeBinding(PaymentType.Credit), null);
                dot.BindClass("IsChequeForDot", PaymentTypeBinding(PaymentType.Cheque), null);
                dot.BindClass("IsTransferForDot", PaymentTypeBinding(PaymentType.Transfer), null);
                dot.EndInit();

                var label = new TextBlock();
                label.BeginInit();
                content.Children.Add(label);
                label.FontSize = 13d;
                label.FontWeight = FontWeight.SemiBold;
                label.Margin = new Thickness(0d, 0d, 0d, 0d);
                var text = new LanguageLocalizeExtension(new ReflectionBindingExtension().ProvideValue(serviceProvider)).ProvideValue(serviceProvider);
                if (text is IBinding textBinding)
                    label.Bind(TextBlock.TextProperty, textBinding);
                else
                    label.Text = text?.ToString();
                label.VerticalAlignment = VerticalAlignment.Center;
                label.TextAlignment = TextAlignment.Center;
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.EndInit();

                content.EndInit();
                border.EndInit();
                button.EndInit();
                return button;
            }
        }
    }
}
