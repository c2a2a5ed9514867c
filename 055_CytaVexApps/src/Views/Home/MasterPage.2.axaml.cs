using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.Services.Avalonia;
using CytaVex.Apps.ViewModels.Home;
using Platform.Shell.Application;
using ReactiveUI.Validation.Extensions;

namespace CytaVex.Apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
}
