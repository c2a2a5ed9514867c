using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Sales.Views;

public partial class QuoteOverviewView : ReactiveUserControl<QuoteOverviewViewModel>
{
}
