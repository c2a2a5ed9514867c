/*
 * Checks the converters that views bind through. PermissionConverter reads the static
 * ApplicationLocalDataProvider, CulturedNumberConverter and EqualityConverter map edited values
 * back to source types, DateTimeToStringConverter bridges DateTime and DateTimeOffset, and
 * ResourceKeyToBrushConverter looks up brushes in the current theme. Tests that touch shared
 * static state restore it in a finally block, so later tests start from the same point.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Repositories.Authentication.Dto;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>The rules of the library's converters that views and view models rely on.</summary>
public class ConverterRulesTests
{
    /// <summary>
    /// The enum gives EqualityConverter values whose names can also be passed as strings.
    /// </summary>
    private enum Status { Available, Booked }

    [Fact]
    public void A_permission_counts_only_when_the_signed_in_role_grants_it()
    {
        // Permissions is static and shared by every test, so the current list is kept here and
        // restored at the end.
        var before = ApplicationLocalDataProvider.Permissions;
        try
        {
            // With no list loaded, every check is false rather than throwing.
            ApplicationLocalDataProvider.Permissions = null;
            Assert.False(PermissionConverter.CheckPermission("Permissions.Clients.Clients.View"));

            ApplicationLocalDataProvider.Permissions =
            [
                new GetUserPermissionsDto { Name = "Permissions.Clients.Clients.View", IsGranted = true },
                new GetUserPermissionsDto { Name = "Permissions.Clients.Clients.Delete", IsGranted = false }
            ];
            // A name counts only when it is listed and its IsGranted is true, so a listed but
            // ungranted name and an absent one both give false. Convert takes the name as its
            // parameter and yields the same answer boxed.
            Assert.True(PermissionConverter.CheckPermission("Permissions.Clients.Clients.View"));
            Assert.False(PermissionConverter.CheckPermission("Permissions.Clients.Clients.Delete"));
            Assert.False(PermissionConverter.CheckPermission("Permissions.Suppliers.Suppliers.View"));
            Assert.Equal(true, new PermissionConverter().Convert(null, typeof(bool), "Permissions.Clients.Clients.View", CultureInfo.InvariantCulture));
        }
        finally
        {
            ApplicationLocalDataProvider.Permissions = before;
        }
    }

    [Fact]
    public void Typed_number_text_goes_back_as_the_source_number_type_and_bad_text_leaves_the_source()
    {
        var converter = new CulturedNumberConverter();

        // The target type decides whether the text is parsed as decimal or double.
        Assert.Equal(1234.5m, converter.ConvertBack("1234.5", typeof(decimal), null, CultureInfo.InvariantCulture));
        Assert.Equal(12d, converter.ConvertBack("12", typeof(double), null, CultureInfo.InvariantCulture));
        // Empty text clears a nullable target, and blank text writes zero to a non-nullable one.
        // Unparseable text returns BindingOperations.DoNothing, which makes Avalonia leave the
        // source property unchanged.
        Assert.Null(converter.ConvertBack("", typeof(decimal?), null, CultureInfo.InvariantCulture));
        Assert.Equal(0m, converter.ConvertBack(" ", typeof(decimal), null, CultureInfo.InvariantCulture));
        Assert.Same(BindingOperations.DoNothing, converter.ConvertBack("12abc", typeof(decimal), null, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void Equality_matches_an_enum_by_value_or_name_and_a_checked_radio_writes_the_parameter_back()
    {
        var converter = new EqualityConverter();

        // The parameter may be either the enum value or its name.
        Assert.Equal(true, converter.Convert(Status.Booked, typeof(bool), Status.Booked, CultureInfo.InvariantCulture));
        Assert.Equal(true, converter.Convert(Status.Booked, typeof(bool), "Booked", CultureInfo.InvariantCulture));
        Assert.Equal(false, converter.Convert(Status.Available, typeof(bool), Status.Booked, CultureInfo.InvariantCulture));
        // A checked radio writes the parameter back, parsed into the target enum. An unchecked one
        // returns DoNothing, so unchecking one radio never overwrites the choice made through
        // another.
        Assert.Equal(Status.Booked, converter.ConvertBack(true, typeof(Status), "Booked", CultureInfo.InvariantCulture));
        Assert.Same(BindingOperations.DoNothing, converter.ConvertBack(false, typeof(Status), Status.Booked, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void A_date_goes_to_a_date_picker_as_DateTimeOffset_and_comes_back_as_DateTime()
    {
        var converter = new DateTimeToStringConverter();
        var date = new DateTime(2025, 3, 14);

        // Asking for DateTimeOffset? wraps the DateTime with the local offset, and converting back
        // to DateTime? returns the original date. A null value shown as text becomes an empty
        // string.
        var shown = converter.Convert(date, typeof(DateTimeOffset?), null, CultureInfo.InvariantCulture);
        Assert.Equal(new DateTimeOffset(date), shown);
        Assert.Equal(date, converter.ConvertBack(shown, typeof(DateTime?), null, CultureInfo.InvariantCulture));
        Assert.Equal(string.Empty, converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// AvaloniaFact runs the test on a headless Avalonia application, so the theme resources exist.
    /// </summary>
    [AvaloniaFact]
    public void A_brush_key_resolves_to_the_brush_of_the_theme_in_use()
    {
        var converter = new ResourceKeyToBrushConverter();
        try
        {
            // ThemeService.Instance is a singleton, so the light theme is applied again in the
            // finally block for the tests that follow.
            ThemeService.Instance.ApplyTheme(ThemeService.LightThemeName);
            var light = (ISolidColorBrush)converter.Convert("GreenSoftBrush", typeof(IBrush), null, CultureInfo.InvariantCulture)!;
            ThemeService.Instance.ApplyTheme(ThemeService.DarkThemeName);
            var dark = (ISolidColorBrush)converter.Convert("GreenSoftBrush", typeof(IBrush), null, CultureInfo.InvariantCulture)!;

            Assert.NotEqual(light.Color, dark.Color);
            // An unknown key gives null.
            Assert.Null(converter.Convert("NoSuchBrush", typeof(IBrush), null, CultureInfo.InvariantCulture));
        }
        finally
        {
            ThemeService.Instance.ApplyTheme(ThemeService.LightThemeName);
        }
    }
}
