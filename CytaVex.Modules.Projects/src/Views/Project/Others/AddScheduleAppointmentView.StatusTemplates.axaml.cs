/*
 * Builds, in code, the objects for a popup list of payment statuses: three converters, two stacked
 * item panels and a button for each status item. The button sends its own item to the
 * SelectStatusCommand found on the DataContext of the nearest Popup in the logical tree. Its
 * border and dot take style classes from a binding that passes the item, with a status as
 * parameter, through the resource registered as "EqualityConverter", so that resource must be
 * resolvable through the service provider passed in.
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
using cytaVex.apps.MVVM.Converters;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Others;
#nullable disable
public partial class AddScheduleAppointmentView : Border
{
  private static partial class StatusTemplates
  {
    public static object CreateDateTimeToStringConverter()
    {
      return new DateTimeToStringConverter();
    }
    public static object CreateEqualityConverter()
    {
      return new EqualityConverter();
    }
    public static object CreateCulturedNumberConverter()
    {
      return new CulturedNumberConverter();
    }
    public static object CreateFirstItemsPanel()
    {
      return new StackPanel { Spacing = 0.0 };
    }
    public static object CreateStatusButton(IServiceProvider serviceProvider)
    {
      var button = new Button();
      button.Classes.Add("NoScale");
      button.Classes.Add("NoPadding");
      button.BorderThickness = new Thickness(0, 0, 0, 0);
      button.Width = 100;
      // Alpha byte is zero, so the background is fully transparent.
      button.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
      // Inside the list the button's DataContext is the status item, so the command has to come
      // from the popup's DataContext.
      button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
      {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Popup), Tree = TreeType.Logical }
      });
      // A path-less binding passes the whole status item as the command parameter.
      button.Bind(Button.CommandParameterProperty, new Binding());

      var statusBorder = new Border();
      button.Content = statusBorder;
      statusBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
      statusBorder.VerticalAlignment = VerticalAlignment.Center;
      statusBorder.Height = 27;
      // Each class is on only while the converter returns true for this item with the given
      // status.
      statusBorder.BindClass("IsPending", CreateStatusBinding(serviceProvider, PaymentStatus.Pending), null);
      statusBorder.BindClass("IsPaid", CreateStatusBinding(serviceProvider, PaymentStatus.Paid), null);

      var content = new StackPanel();
      statusBorder.Child = content;
      content.Orientation = Orientation.Horizontal;
      content.Margin = new Thickness(12, 0, 12, 0);

      var dot = new Border();
      content.Children.Add(dot);
      dot.Height = 7;
      dot.Width = 7;
      dot.Opacity = 0.9;
      dot.VerticalAlignment = VerticalAlignment.Center;
      // A radius far above half of the 7-pixel size rounds the dot into a circle.
      dot.CornerRadius = new CornerRadius(100, 100, 100, 100);
      dot.Margin = new Thickness(0, 0, 7, 0);
      dot.BindClass("IsPendingForDot", CreateStatusBinding(serviceProvider, PaymentStatus.Pending), null);
      dot.BindClass("IsPaidForDot", CreateStatusBinding(serviceProvider, PaymentStatus.Paid), null);

      var label = new TextBlock();
      content.Children.Add(label);
      label.FontSize = 14;
      label.FontWeight = FontWeight.SemiBold;
      label.Margin = new Thickness(0, 0, 0, 0);
      // The localize extension may return a binding or a plain string, so both cases are handled.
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
    public static object CreateSecondItemsPanel()
    {
      return new StackPanel { Spacing = 0.0 };
    }
    private static Binding CreateStatusBinding(IServiceProvider serviceProvider, PaymentStatus status)
    {
      return new Binding(".")
      {
        Converter = (IValueConverter)new StaticResourceExtension("EqualityConverter").ProvideValue(serviceProvider),
        ConverterParameter = status,
      };
    }
  }
}
