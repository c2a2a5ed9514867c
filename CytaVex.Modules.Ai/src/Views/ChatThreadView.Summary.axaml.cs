using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Ai.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Ai.Views;

/// <summary>Chat-Thread: eine Assistenten-Antwortblase.</summary>
public partial class ChatThreadView : ReactiveUserControl<ChatThreadViewModel>
{
}
