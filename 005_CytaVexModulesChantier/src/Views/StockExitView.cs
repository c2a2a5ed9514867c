namespace CytaVex.Modules.Chantier.Views {
    using CytaVex.Modules.Chantier.ViewModels;
    using Avalonia.Markup.Xaml;
    
    
    /// <summary>
    /// Markup uses reflection bindings, so renamed view model properties fail only at runtime.
    /// </summary>
    public class StockExitView : Avalonia.ReactiveUI.ReactiveUserControl<StockExitViewModel> {
        
        public StockExitView() {
            // Loads the matching .axaml markup; without it the panel has no fields or buttons.
            InitializeComponent(true);
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.18.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        public void InitializeComponent(bool loadXaml = true) {
            if ((loadXaml == true)) {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
