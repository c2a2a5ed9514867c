/*
 * Validation-enabled base for view models: adds a page size of 10, mapper and desktop-lifetime
 * properties that this class never assigns, and three reactive flags.
 */
using MapsterMapper;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

public class ValidativeViewModelBase : ReactiveValidationObject
{
    protected readonly int PageSize = 10;

    protected IMapper ObjectMapper { get; set; }
    protected IClassicDesktopStyleApplicationLifetime Desktop { get; set; }


    [Reactive] public bool IsSuccess { get; set; }
    [Reactive] public bool IsBusyButton { get; set; }
    [Reactive] public FlowDirection FlowDirection { get; set; }
}
