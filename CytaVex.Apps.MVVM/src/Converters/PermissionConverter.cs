using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Application;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// Whether the signed-in user's role grants the permission named by the parameter
/// (e.g. "Permissions.Settings.Documents.View").
/// </summary>
public class PermissionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        CheckPermission(parameter as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    public static bool CheckPermission(string permission) =>
        !string.IsNullOrEmpty(permission)
        && ApplicationLocalDataProvider.Permissions?.Any(p => p.IsGranted && p.Name == permission) == true;
}
