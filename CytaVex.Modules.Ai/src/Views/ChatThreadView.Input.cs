using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CytaVex.Modules.Ai.ViewModels;

namespace CytaVex.Modules.Ai.Views;

/// <summary>
/// The thread's input pieces: suggestion buttons, a file dropped on the thread becoming the
/// attachment of the next question, and the question box's copy and cut as plain text.
/// </summary>
public partial class ChatThreadView
{
    /// <summary>A suggested question: a click asks it.</summary>
    private Control BuildSuggestion()
    {
        var button = new Button();
        button.Classes.Add("Suggestion");
        button.Bind(ContentControl.ContentProperty, new Binding());
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(Button.CommandProperty, new Binding("DataContext.AskSuggestionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ChatThreadView) }
        });
        return button;
    }

    private static bool HasFiles(DragEventArgs e) => e.Data.Contains(DataFormats.Files);

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        e.DragEffects = HasFiles(e) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (!HasFiles(e) || ViewModel is not { } thread) return;
        e.Handled = true;
        // Only the first file is taken: a question carries one attachment.
        if (e.Data.GetFiles()?.OfType<IStorageFile>().FirstOrDefault() is not { } file) return;
        await using var stream = await file.OpenReadAsync();
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        thread.Attach(file.Name, memory.ToArray());
    }

    /// <summary>Files dropped on the question box come to the thread too, not into the box as text.</summary>
    private void OnTunnelDragOver(object? sender, DragEventArgs e)
    {
        if (HasFiles(e)) OnDragOver(sender, e);
    }

    private void OnTunnelDrop(object? sender, DragEventArgs e)
    {
        if (HasFiles(e)) OnDrop(sender, e);
    }

    private void OnQuestionClipboardCopy(object? sender, RoutedEventArgs e) => CopySelection(e, cut: false);

    private void OnQuestionClipboardCut(object? sender, RoutedEventArgs e) => CopySelection(e, cut: true);

    /// <summary>The selection of the question box goes to the clipboard as plain text.</summary>
    private void CopySelection(RoutedEventArgs e, bool cut)
    {
        if (QuestionBox.SelectedText is not { Length: > 0 } text || TopLevel.GetTopLevel(this)?.Clipboard is not { } clipboard) return;
        e.Handled = true;
        _ = clipboard.SetTextAsync(text);
        if (cut) QuestionBox.SelectedText = string.Empty;
    }
}
