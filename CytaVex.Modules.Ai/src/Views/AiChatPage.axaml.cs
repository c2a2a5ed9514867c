using Avalonia.ReactiveUI;
using CytaVex.Modules.Ai.ViewModels;

namespace CytaVex.Modules.Ai.Views;

public partial class AiChatPage : ReactiveUserControl<AiChatPageViewModel>
{
    public AiChatPage()
    {
        InitializeComponent();
    }
}
