using Avalonia.Controls;

namespace CytaVex.Modules.Ai.Views;

/// <summary>The card of an action the assistant proposes: confirm or dismiss, then its outcome.</summary>
public partial class ChatActionCardView : UserControl
{
    public ChatActionCardView()
    {
        InitializeComponent();
    }
}
