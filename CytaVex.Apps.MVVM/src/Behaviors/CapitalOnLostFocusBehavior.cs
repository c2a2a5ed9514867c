using System.Globalization;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace CytaVex.Apps.MVVM.Behaviors;

/// <summary>When the text box loses focus, each word of its text starts with a capital ("jean-paul" → "Jean-Paul").</summary>
public class CapitalOnLostFocusBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.LostFocus += OnLostFocus;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.LostFocus -= OnLostFocus;
        base.OnDetaching();
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(AssociatedObject.Text))
            AssociatedObject.Text = Capitalize(AssociatedObject.Text);
    }

    public static string Capitalize(string text)
    {
        var chars = text.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
            if (i == 0 || !char.IsLetter(chars[i - 1]) && chars[i - 1] != '\'')
                chars[i] = char.ToUpper(chars[i], CultureInfo.CurrentCulture);
        return new string(chars);
    }
}
