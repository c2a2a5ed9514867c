using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;

namespace CytaVex.Apps.MVVM.Behaviors;

/// <summary>Keeps a text box's text in capitals as it is typed (e.g. a last name).</summary>
public class UppercaseBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.TextChanged += OnTextChanged;
    }

    protected override void OnDetaching()
    {
        AssociatedObject.TextChanged -= OnTextChanged;
        base.OnDetaching();
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        var text = AssociatedObject.Text;
        var upper = text?.ToUpperInvariant();
        if (upper == text)
            return;
        var caret = AssociatedObject.CaretIndex;
        AssociatedObject.Text = upper;
        AssociatedObject.CaretIndex = caret;
    }
}
