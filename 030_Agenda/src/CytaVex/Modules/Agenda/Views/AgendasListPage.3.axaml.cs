using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Agenda.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace CytaVex.Modules.Agenda.Views;

public partial class AgendasListPage : ReactiveUserControl<AgendasListViewModel>
{
}
