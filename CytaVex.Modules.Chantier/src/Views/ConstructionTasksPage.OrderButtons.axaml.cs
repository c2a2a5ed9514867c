using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views
{
    public partial class ConstructionTasksPage : Avalonia.ReactiveUI.ReactiveUserControl<ConstructionTasksViewModel>
    {
        private static object BuildTaskActionsPanel(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            SetValueOrBinding(panel, StackPanel.SpacingProperty,
                new StaticResourceExtension("GapTight").ProvideValue(serviceProvider), BindingPriority.Template);
            return panel;
        }

        private static object BuildOpenOrderButton(IServiceProvider serviceProvider)
        {
            var button = new Button();
            button.Classes.Add("HasLightHoverAndPressedBackground");
            SetValueOrBinding(button, TemplatedControl.PaddingProperty,
                new StaticResourceExtension("PaddingChip").ProvideValue(serviceProvider), BindingPriority.LocalValue);
            SetValueOrBinding(button, TemplatedControl.CornerRadiusProperty,
                new StaticResourceExtension("CornerRadiusControl").ProvideValue(serviceProvider), BindingPriority.LocalValue);
            button.Bind(TemplatedControl.BackgroundProperty,
                new DynamicResourceExtension("GrayBackgroundBrush2").ProvideValue(serviceProvider));
            SetValueOrBinding(button, ToolTip.TipProperty,
                new LanguageLocalizeExtension("TaskOpenOrder").ProvideValue(serviceProvider), BindingPriority.LocalValue);
            button.Bind(Button.CommandProperty, new Binding("DataContext.OpenOrderCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            button.Bind(Button.CommandParameterProperty, new Binding());

            var numberText = new TextBlock();
            button.Content = numberText;
            numberText.Classes.Add("Micro");
            numberText.Bind(TextBlock.ForegroundProperty,
                new DynamicResourceExtension("BlueBrush").ProvideValue(serviceProvider));
            numberText.Bind(TextBlock.TextProperty, new Binding("Number"));
            return button;
        }

        private static void SetValueOrBinding(AvaloniaObject target, AvaloniaProperty property, object? value, BindingPriority priority)
        {
            if (value is IBinding binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value, priority);
        }
    }
}
