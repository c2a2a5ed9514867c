using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using System.Reactive.Concurrency;

namespace cytaVex.Modules.Cashier.Views
{
    public class FilterCashierPopup : Popup, IScreen
    {
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.2.0")]
        internal global::Avalonia.Controls.Primitives.Popup CasherFilterWindow;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.2.0")]
        internal global::Avalonia.Controls.Primitives.ToggleButton StartDateButton;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.2.0")]
        internal global::Avalonia.Controls.Primitives.ToggleButton EndDateButton;
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.2.0")]
        internal global::Avalonia.Controls.Primitives.ToggleButton CashierNameToggleButton;

        public RoutingState Router => new();

        public FilterCashierPopup()
        {
            InitializeComponent(true);
        }

        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.2.0")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            var nameScope = this.FindNameScope();
            this.CasherFilterWindow = nameScope?.Find<global::Avalonia.Controls.Primitives.Popup>("CasherFilterWindow");
            this.StartDateButton = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("StartDateButton");
            this.EndDateButton = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("EndDateButton");
            this.CashierNameToggleButton = nameScope?.Find<global::Avalonia.Controls.Primitives.ToggleButton>("CashierNameToggleButton");
        }
    }
}
