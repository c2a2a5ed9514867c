/*
 * Builds two pieces of MasterPage's templates in code: a horizontal items panel and a round badge
 * showing a bound Initials value. Both builders take the service provider of the template being
 * loaded and use it to look up named resources. Fixed values go through SetStaticResource, while
 * theme brushes are attached as dynamic resource bindings.
 */
#pragma warning disable 1591

namespace CytaVex.Apps.Views.Home
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.ReactiveUI;
    
    
    /// <summary>
    /// MasterPage
    /// </summary>
    public partial class MasterPage : ReactiveWindow<CytaVex.Apps.ViewModels.Home.MasterPageViewModel>, ReactiveUI.IScreen
    {
        private class Builders
        {
            public static object BuildHorizontalItemsPanel(global::System.IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                // Template priority sits below local values, so a value set directly on the panel
                // later wins over these.
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                SetStaticResource(panel, StackPanel.SpacingProperty, serviceProvider, "GapTight", BindingPriority.Template);
                return panel;
            }
            
            public static object BuildInitialsBadge(global::System.IServiceProvider serviceProvider)
            {
                var border = new Border();
                // The badge uses LocalValue priority instead, so these sizes and shapes outrank
                // values that styles give the border.
                SetStaticResource(border, Layoutable.WidthProperty, serviceProvider, "MetricAvatar", BindingPriority.LocalValue);
                SetStaticResource(border, Layoutable.HeightProperty, serviceProvider, "MetricAvatar", BindingPriority.LocalValue);
                SetStaticResource(border, Border.CornerRadiusProperty, serviceProvider, "CornerRadiusCircle", BindingPriority.LocalValue);
                // Dynamic resources stay bound, so the background and border brush follow later
                // changes to these resources, unlike the one-time static lookups.
                border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("HoverBackground").ProvideValue(serviceProvider));
                border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("AppCardBrush").ProvideValue(serviceProvider));
                SetStaticResource(border, Border.BorderThicknessProperty, serviceProvider, "BorderThin", BindingPriority.LocalValue);

                var initials = new TextBlock();
                border.Child = initials;
                initials.Classes.Add("Meta");
                // Initials is resolved against the TextBlock's inherited DataContext.
                initials.Bind(TextBlock.TextProperty, new Binding("Initials"));
                initials.HorizontalAlignment = HorizontalAlignment.Center;
                initials.VerticalAlignment = VerticalAlignment.Center;
                return border;
            }

            private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, global::System.IServiceProvider serviceProvider, string key, BindingPriority priority)
            {
                var value = new StaticResourceExtension(key).ProvideValue(serviceProvider);
                // A static resource can itself resolve to a binding, which has to be attached with
                // Bind rather than passed to SetValue. On that path the priority argument is not
                // used.
                if (value is IBinding binding)
                {
                    target.Bind(property, binding);
                }
                else
                {
                    target.SetValue(property, value, priority);
                }
            }
        }
    }
}

#pragma warning restore 1591
