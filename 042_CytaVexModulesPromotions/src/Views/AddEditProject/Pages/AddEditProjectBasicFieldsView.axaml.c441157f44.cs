using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Promotions.Views.AddEditProject.Pages
{
    public class AddEditProjectBasicFieldsView : UserControl
    {
        public AddEditProjectBasicFieldsView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passing false skips loading the markup, so none of the form's fields or bindings exist.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.18.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
