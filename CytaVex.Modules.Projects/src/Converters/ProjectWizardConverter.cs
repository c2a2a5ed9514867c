/*
 * Binds a LayoutType to a bool by matching the enum name against the converter parameter;
 * converting back is not supported.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using cytaVex.apps.MVVM.Views;

namespace cytaVex.Modules.Projects.Converters
{
    public class ProjectWizardConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The match is an ordinal, case-sensitive string comparison, so a parameter "X"
            // matches only LayoutType.X.
            if (((LayoutType)value).ToString() == parameter.ToString())
                return true;
            else
                return false;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
