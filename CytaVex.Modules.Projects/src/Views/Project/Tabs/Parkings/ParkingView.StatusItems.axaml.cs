/*
 * Builds two pieces of the parking view's status-item markup in code: an empty StackPanel with
 * zero spacing, and a button for a single payment-type item. Each builder creates a context from
 * the service provider, records its outermost control as that context's IntermediateRoot, and
 * returns that control. The button sends the item to a command on the DataContext of the nearest
 * enclosing Popup. It marks a coloured dot and a surrounding border with style classes by
 * comparing the item with each PaymentType value. Its label is the item passed through the
 * localization extension.
 */
#pragma warning disable 1591
#pragma warning disable 219
#pragma warning disable 105

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using cytaVex.Enums;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Controls.Presenters;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using cytaVex.apps.MVVM.Extensions;

public partial class ParkingView : global::Avalonia.ReactiveUI.ReactiveUserControl<cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings.ParkingViewModel>
{
    private partial class XamlClosure_13
    {
        /// <summary>
        /// Zero spacing keeps the stacked children flush against each other.
        /// </summary>
        public static object Build_14(IServiceProvider prov)
        {
#pragma warning disable 168, 219
            var parent = ParkingView.CreateContext(prov);
            var panel = new Avalonia.Controls.StackPanel();
            panel.SetValue(Avalonia.Controls.StackPanel.SpacingProperty, 0d, BindingPriority.Template);
            parent.IntermediateRoot = panel;
            return parent.IntermediateRoot;
        }

        public static object Build_15(IServiceProvider prov)
        {
#pragma warning disable 168, 219
            var parent = ParkingView.CreateContext(prov);

            // Builds a binding to the item itself, converted by the EqualityConverter resource
            // with the given payment type as parameter; BindClass adds the class while that
            // converted value is true.
            Binding PaymentTypeBinding(PaymentType paymentType) => new ReflectionBindingExtension(".")
            {
                Converter = (IValueConverter)new StaticResourceExtension("EqualityConverter").ProvideValue(parent),
                ConverterParameter = paymentType
            }.ProvideValue(parent);

            var button = new Avalonia.Controls.Button {
                Classes = {"NoScale", "NoPadding", },
                BorderThickness = new global::Avalonia.Thickness(0D, 0D, 0D, 0D),
                Width = 100d,
                Background = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215U),
            };
            parent.IntermediateRoot = button;
            // Resolved by reflection at run time: the path climbs to the nearest Popup ancestor
            // and casts its DataContext to ScheduleParkingModel, so renaming that command is not
            // caught at build time.
            button[!Avalonia.Controls.Button.CommandProperty] = new ReflectionBindingExtension("$parent[Popup].((models:ScheduleParkingModel)DataContext).ChangePaymentTypeCommand").ProvideValue(parent);
            // A binding with no path yields the item itself, so the command receives the payment
            // type this button shows.
            button[!Avalonia.Controls.Button.CommandParameterProperty] = new ReflectionBindingExtension().ProvideValue(parent);

            var dot = new Avalonia.Controls.Border {
                Height = 7d,
                Width = 7d,
                Opacity = 0.9D,
                VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center,
                CornerRadius = new global::Avalonia.CornerRadius(100D, 100D, 100D, 100D),
                Margin = new global::Avalonia.Thickness(0D, 0D, 7D, 0D),
            };
            // One class per payment type; for an item equal to Carte only IsCreditForDot is set,
            // and the other three stay off.
            dot.BindClass("IsCashForDot", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Espace), null);
            dot.BindClass("IsCreditForDot", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Carte), null);
            dot.BindClass("IsChequeForDot", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Cheque), null);
            dot.BindClass("IsTransferForDot", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Virement), null);

            var text = new Avalonia.Controls.TextBlock {
                FontSize = 13d,
                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center,
                TextAlignment = global::Avalonia.Media.TextAlignment.Center,
                HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center,
                Margin = new global::Avalonia.Thickness(0D, 0D, 0D, 0D),
            };
            // The extension may hand back either a binding, which keeps the text updating, or a
            // plain value, which is set once; a null value leaves Text null.
            var localizedText = new LanguageLocalizeExtension(new ReflectionBindingExtension().ProvideValue(parent)).ProvideValue(parent);
            if (localizedText is IBinding textBinding)
                text.Bind(Avalonia.Controls.TextBlock.TextProperty, textBinding);
            else
                text.Text = localizedText?.ToString();

            var border = new Avalonia.Controls.Border {
                HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center,
                Height = 27d,
                Child = new Avalonia.Controls.StackPanel {
                    Orientation = global::Avalonia.Layout.Orientation.Horizontal,
                    Margin = new global::Avalonia.Thickness(12D, 0D, 12D, 0D),
                    Children = {dot, text},
                },
            };
            // Same four comparisons as the dot, with class names without the ForDot suffix, so the
            // border and the dot can be styled separately.
            border.BindClass("IsCash", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Espace), null);
            border.BindClass("IsCredit", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Carte), null);
            border.BindClass("IsCheque", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Cheque), null);
            border.BindClass("IsTransfer", PaymentTypeBinding(global::cytaVex.Enums.PaymentType.Virement), null);

            // The returned root is the button, set as IntermediateRoot before its children were
            // built.
            button.Content = border;
            return parent.IntermediateRoot;
        }
    }
}
#pragma warning restore 1591
