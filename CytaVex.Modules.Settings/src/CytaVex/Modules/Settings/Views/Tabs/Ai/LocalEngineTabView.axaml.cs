using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace CytaVex.Modules.Settings.Views.Tabs.Ai;

/// <summary>Code-behind for <see cref="LocalEngineTabView"/>.</summary>
public partial class LocalEngineTabView : ReactiveUserControl<LocalEngineTabViewModel>
{
	/// <summary>Initialises the view component.</summary>
	public LocalEngineTabView()
	{
		// Loads the layout from the paired markup file; without this call the control shows
		// nothing.
		this.InitializeComponent();
		// The catalogue rows are built in code: a radio row for conversation models, a download
		// row for the helper models.
		ConversationModelList.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<CatalogModelRow>((_, _) => BuildModelRow(null));
		HelperModelList.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<CatalogModelRow>((_, _) => BuildModelRow());
	}
}
