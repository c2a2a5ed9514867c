/*
 * Builds the TextBlock controls used to display items on the add-client page. Two builders bind
 * the whole item through the page's "Localize" converter resource, and one binds the item's Label
 * property.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.Module.Clients.Views
{
    public partial class AddClientPage : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Apps.Module.Clients.ViewModels.AddClientViewModel>
    {
        private Control BuildLocalizedItem()
        {
            var textBlock = new TextBlock();
            // With no path, the binding targets the data context itself, so the whole item goes
            // through the converter. The `as` cast leaves Converter null when the resource is
            // missing or is not an IValueConverter.
            textBlock.Bind(TextBlock.TextProperty, new Binding
            {
                Converter = this.FindResource("Localize") as IValueConverter
            });
            return textBlock;
        }

        private Control BuildLocalizedSelectedItem()
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding
            {
                Converter = this.FindResource("Localize") as IValueConverter
            });
            return textBlock;
        }

        private Control BuildLabelItem()
        {
            var textBlock = new TextBlock();
            // The path is looked up by name on the data context at runtime.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            return textBlock;
        }
    }
} // namespace CytaVex.Apps.Module.Clients.Views
