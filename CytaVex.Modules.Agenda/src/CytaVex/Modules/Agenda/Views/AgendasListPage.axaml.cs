using System;
using System.CodeDom.Compiler;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Agenda.Converters;

namespace CytaVex.Modules.Agenda.Views;

public partial class AgendasListPage : ReactiveUserControl<ViewModels.AgendasListViewModel>
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.18.0")]
    internal SatialInterfaces.Controls.Calendar.CalendarControl AgendaCalendarControl;

    private static Action<object> _populateOverride;

    public AgendasListPage()
    {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.18.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            PopulateXaml(this);
        }

        AgendaCalendarControl = this.FindNameScope()?.Find<SatialInterfaces.Controls.Calendar.CalendarControl>("AgendaCalendarControl");
    }

    private static void PopulateXaml(AgendasListPage page)
    {
        if (_populateOverride != null)
        {
            _populateOverride(page);
            return;
        }

        Populate(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), page);
    }

    private partial class Builders
    {
        public static object BuildTypeBackgroundConverter(IServiceProvider prov)
        {
            return new AgendaTypeToBackgroundColorConverter();
        }

        public static object BuildTypeTopLayerBackgroundConverter(IServiceProvider prov)
        {
            return new AgendaTypeToTopLayerBackgroundColorConverter();
        }

        public static object BuildFlatButtonTemplate(IServiceProvider prov)
        {
            var root = new Border();
            root.BeginInit();
            root.Name = "PART_Root";
            (prov?.GetService(typeof(INameScope)) as INameScope)?.Register("PART_Root", root);
            root.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue());
            root.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty).ProvideValue());
            root.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue());
            root.Bind(Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty).ProvideValue());

            var presenter = new ContentPresenter();
            presenter.BeginInit();
            root.Child = presenter;
            presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty).ProvideValue());
            presenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            presenter.EndInit();

            root.EndInit();
            return root;
        }

        public static object BuildLocalizedItem(IServiceProvider prov)
        {
            var textBlock = new TextBlock();
            textBlock.BeginInit();

            var binding = new ReflectionBindingExtension().ProvideValue(prov);
            var text = new LanguageLocalizeExtension(binding).ProvideValue(prov);
            if (text is IBinding textBinding)
            {
                textBlock.Bind(TextBlock.TextProperty, textBinding);
            }
            else
            {
                textBlock.Text = text as string;
            }

            textBlock.EndInit();
            return textBlock;
        }
    }
}
