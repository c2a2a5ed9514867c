using Avalonia.Controls;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>A link inside a line of text (e.g. an attachment of a task); clicking it runs Click or Command.</summary>
public class InlineLink : Button
{
    protected override Type StyleKeyOverride => typeof(EntityLink);
}
