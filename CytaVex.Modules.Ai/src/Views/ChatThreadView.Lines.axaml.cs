using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Ai.ViewModels;

namespace CytaVex.Modules.Ai.Views;

public partial class ChatThreadView : ReactiveUserControl<ChatThreadViewModel>
{
    /// <summary>
    /// A wrapped secondary line bound to the item itself.
    /// </summary>
    private static Control BuildMetaText()
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        // An empty binding path binds to the whole DataContext, so each item of the list is shown
        // as its own text.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.Classes.Add("Meta");
        return text;
    }

    /// <summary>
    /// One step of the step log: its label followed by its duration.
    /// </summary>
    private static Control BuildStepLine()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Classes.Add("Meta");
        panel.Children.Add(label);

        var duration = new TextBlock();
        // Duration already holds its leading separator, or is empty for short steps, so no spacing
        // is added between the two blocks.
        duration.Bind(TextBlock.TextProperty, new Binding("Duration"));
        duration.Classes.Add("Meta");
        panel.Children.Add(duration);

        return panel;
    }
}
