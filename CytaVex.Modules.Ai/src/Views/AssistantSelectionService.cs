using Avalonia.Controls;

namespace CytaVex.Modules.Ai.Views;

/// <summary>
/// Keeps the selection of the assistant's question box while the user clicks elsewhere in the
/// thread (a suggestion, a link, the send button), and gives it back when the box is focused again.
/// </summary>
public static class AssistantSelectionService
{
    public static void Attach(TextBox box)
    {
        (int Start, int End) kept = (0, 0);
        box.LostFocus += (_, _) => kept = (box.SelectionStart, box.SelectionEnd);
        box.GotFocus += (_, _) =>
        {
            var length = box.Text?.Length ?? 0;
            if (kept.End > kept.Start && kept.End <= length)
            {
                box.SelectionStart = kept.Start;
                box.SelectionEnd = kept.End;
            }
        };
    }
}
