/*
 * Registers value converters in this control's resources under string keys, then builds a text
 * block that shows OverAllTotal through the currency converter; the converter is looked up by key,
 * so AddConverterResources must run before BuildOverAllTotalText.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Converters;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;

namespace cytaVex.Modules.Projects.Views.ProjectsList
{
    public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
    {
        private void AddConverterResources()
        {
            Resources["CurrencyConverter"] = new CurrencyConverter();
            Resources["PermissionConverter"] = new PermissionConverter();
            Resources["EqualityConverter"] = new EqualityConverter();
        }

        private Control BuildOverAllTotalText()
        {
            var textBlock = new TextBlock();
            // The binding path is resolved against the text block's data context, not against this
            // class.
            textBlock.Bind(TextBlock.TextProperty, new Binding("OverAllTotal")
            {
                Converter = (IValueConverter)this.FindResource("CurrencyConverter")
            });
            return textBlock;
        }
    }
}
