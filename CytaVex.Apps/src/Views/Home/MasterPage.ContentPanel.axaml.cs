/*
 * Builds the window's content area as a lazy-loading panel with resource-defined padding, whose
 * content is bound to its own data context.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.ViewModels.Home;
using ReactiveUI;

namespace CytaVex.Apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
	private Control BuildContentPanel()
	{
		var panel = new LazyLoadingPanel();
		panel.BeginInit();
		panel.SetValue(TemplatedControl.PaddingProperty, this.FindResource("PaddingComponent"));
		// A Binding with no path makes Content follow the panel's inherited DataContext itself.
		panel[!ContentControl.ContentProperty] = new Binding();
		panel.EndInit();
		return panel;
	}
}
