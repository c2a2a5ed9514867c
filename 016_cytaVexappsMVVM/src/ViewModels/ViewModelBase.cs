using AutoMapper;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.apps.MVVM.ViewModels;

/// <summary>
/// Shared base for screen models; ReactiveUI.Fody weaves change notification into the [Reactive]
/// properties at build time.
/// </summary>
public class ViewModelBase : ReactiveObject
{
    protected readonly int PageSize = 10;

    protected IMapper ObjectMapper { get; set; }
    protected IClassicDesktopStyleApplicationLifetime Desktop { get; set; }


    [Reactive] public bool IsSuccess { get; set; }
    [Reactive] public bool IsBusyButton { get; set; }
    [Reactive] public FlowDirection FlowDirection { get; set; }
}
