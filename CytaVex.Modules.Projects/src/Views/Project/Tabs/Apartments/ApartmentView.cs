/*
 * Builds, in code, the panel and item template for a list of payment-status choices. Each item
 * becomes a transparent button that runs a command taken from the enclosing Popup's DataContext,
 * passing the item itself as the parameter. Inside the button are a background border, a small
 * round dot and a localized label. The border and the dot carry style classes that switch on when
 * the item equals Pending or Paid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments
{
    public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
    {
        /// <summary>
        /// Each read creates a new template. Items stack vertically with no spacing.
        /// </summary>
        private ITemplate<Panel?> StatusItemsPanel =>
            new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 0d });

        /// <summary>
        /// The item and scope are ignored. Every binding inside the button reads the item through
        /// its inherited DataContext.
        /// </summary>
        private IDataTemplate StatusItemTemplate =>
            new FuncDataTemplate<object>((item, scope) => BuildStatusButton());

        private Control BuildStatusButton()
        {
            var button = new Button
            {
                BorderThickness = new Thickness(0d),
                Width = 100d,
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
            button.Classes.Add("NoScale");
            button.Classes.Add("NoPadding");
            // The item is the button's own DataContext, so the command is resolved on the nearest
            // Popup found in the logical tree instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext.ChangeStatusCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(Popup),
                    Tree = TreeType.Logical
                }
            });
            // A path-less binding passes the whole item, so the command receives the status that
            // was clicked.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var background = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 27d
            };
            // A status that is neither Pending nor Paid gets neither class, which leaves the
            // border without status styling.
            background.BindClass("IsPending", CreateStatusBinding(PaymentStatus.Pending), null);
            background.BindClass("IsPaid", CreateStatusBinding(PaymentStatus.Paid), null);
            button.Content = background;

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(12d, 0d, 12d, 0d)
            };
            background.Child = content;

            var dot = new Border
            {
                Height = 7d,
                Width = 7d,
                Opacity = 0.9,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(100d),
                Margin = new Thickness(0d, 0d, 7d, 0d)
            };
            dot.BindClass("IsPendingForDot", CreateStatusBinding(PaymentStatus.Pending), null);
            dot.BindClass("IsPaidForDot", CreateStatusBinding(PaymentStatus.Paid), null);
            content.Children.Add(dot);

            var label = new TextBlock
            {
                FontSize = 13d,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0d)
            };
            // ProvideValue may return either a binding or a plain string, so both cases are
            // handled. Any other result leaves the text null.
            var localizedText = new LanguageLocalizeExtension(new Binding()).ProvideValue(null!);
            if (localizedText is IBinding textBinding)
                label.Bind(TextBlock.TextProperty, textBinding);
            else
                label.Text = localizedText as string;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextAlignment = TextAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Center;
            content.Children.Add(label);

            return button;
        }

        /// <summary>
        /// The binding path "." compares the item itself with the given status. Because the
        /// resource is cast with as, a missing or mismatched EqualityConverter leaves Converter
        /// null.
        /// </summary>
        private Binding CreateStatusBinding(PaymentStatus status)
        {
            return new Binding(".")
            {
                Converter = this.FindResource("EqualityConverter") as IValueConverter,
                ConverterParameter = status
            };
        }
    }
}
