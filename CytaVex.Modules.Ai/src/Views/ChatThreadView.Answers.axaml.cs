/*
 * Builds, in code, the controls this chat view uses for table answers and suggestion buttons, each
 * bound by path to whatever data context it is given rather than to the view model directly.
 * Spacing and margins come from named resources and keep control defaults when a resource is
 * absent or of another type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Ai.ViewModels;

namespace CytaVex.Modules.Ai.Views;

public partial class ChatThreadView : ReactiveUserControl<ChatThreadViewModel>
{
    public ChatThreadView(ChatThreadViewModel viewModel)
    {
        InitializeComponent();
        // Assigned after InitializeComponent, so the markup-defined controls exist before the view
        // model is attached.
        ViewModel = viewModel;
    }

    private Control BuildTableAnswer()
    {
        var panel = new StackPanel();
        if (this.FindResource("GapTight") is double spacing)
            panel.Spacing = spacing;
        if (this.FindResource("GapTightY") is Thickness margin)
            panel.Margin = margin;

        var table = new AnswerTable();
        panel.Children.Add(table);
        // An empty Binding passes the data context itself to Table, so that same object must also
        // expose Footer.
        table.Bind(AnswerTable.TableProperty, new Binding());

        var footer = new TextBlock();
        panel.Children.Add(footer);
        footer.Bind(TextBlock.TextProperty, new Binding("Footer"));
        footer.Classes.Add("Meta");

        return panel;
    }

    private Panel BuildSuggestionsPanel()
    {
        return new WrapPanel();
    }

    private Control BuildSuggestionButton()
    {
        var button = new Button();
        button.Classes.Add("Suggestion");
        if (this.FindResource("GapTightAll") is Thickness margin)
            button.Margin = margin;
        // Both bindings resolve against the button's data context, which must supply OpenCommand
        // and Label.
        button.Bind(Button.CommandProperty, new Binding("OpenCommand"));
        button.Bind(ContentControl.ContentProperty, new Binding("Label"));
        return button;
    }
}
