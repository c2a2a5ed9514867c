using Avalonia.ReactiveUI;
using CytaVex.Modules.Ai.ViewModels;

namespace CytaVex.Modules.Ai.Views;

public partial class AiChatWidgetView : ReactiveUserControl<AiChatWidgetViewModel>
{
    public AiChatWidgetView()
    {
        InitializeComponent();
    }
}
