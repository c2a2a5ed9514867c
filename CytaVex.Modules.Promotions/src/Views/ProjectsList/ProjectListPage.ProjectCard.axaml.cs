/*
 * Builds in code two pieces of the project list page's visuals: a template for tab segments and a
 * card that shows one project. The segment template takes its background, corner radius, padding,
 * height and content from the control it templates, so styles set on that control reach the inner
 * border. The card binds to a project item's Id, Name, Address, BlocksQty, OverAllTotal and
 * CurrentProjectStatus. Gaps, radii, icons and converters are looked up with FindResource, and any
 * that are missing or of the wrong type leave the control's defaults in place.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.Converters;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList
{
    public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
    {
        private static ProjectImageConverter BuildProjectImageConverter()
        {
            // Each call returns a new converter; nothing here caches it.
            return new ProjectImageConverter();
        }

        /// <summary>
        /// The look of a tab segment: a rounded surface named PART_Root around the content, which
        /// the page's styles colour on hover and when checked.
        /// </summary>
        private static Control BuildSegmentTemplate(INameScope scope)
        {
            var root = new Border { Name = "PART_Root" };
            // Registering the border in the template's name scope is what lets name lookups inside
            // the template find PART_Root; setting Name alone does not add it there.
            scope.Register("PART_Root", root);
            root.Bind(Border.BackgroundProperty, new Binding("Background") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            root.Bind(Border.CornerRadiusProperty, new Binding("CornerRadius") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            root.Bind(Decorator.PaddingProperty, new Binding("Padding") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            root.Bind(Layoutable.HeightProperty, new Binding("Height") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

            var presenter = new ContentPresenter();
            root.Child = presenter;
            presenter.Bind(ContentPresenter.ContentProperty, new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            // Template priority lets a style or local value on the presenter override this
            // centring.
            presenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            return root;
        }

        private Control BuildProjectCard()
        {
            var card = new StackPanel();
            // Pattern matching skips the assignment if the resource is absent or not a double, so
            // the spacing stays at its default.
            if (this.FindResource("GapDefault") is double gap)
                card.Spacing = gap;

            var imageFrame = new Border
            {
                Height = 86d,
                ClipToBounds = true
            };
            if (this.FindResource("CornerRadiusSurface") is CornerRadius cornerRadius)
                imageFrame.CornerRadius = cornerRadius;
            if (this.FindResource("GapTightBottom") is Thickness margin)
                imageFrame.Margin = margin;
            // The ! indexer binds the property, and a dynamic resource makes the brush follow
            // later resource or theme changes.
            imageFrame[!Border.BackgroundProperty] = new DynamicResourceExtension("GrayBackgroundBrush");
            card.Children.Add(imageFrame);

            var imageHost = new Panel();
            imageFrame.Child = imageHost;

            // The icon is added to the panel before the image, so the image draws on top of it;
            // the icon shows through whenever the image has nothing to draw.
            var iconBox = new Viewbox
            {
                Width = 30d,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.6
            };
            var icon = new Path
            {
                Data = this.FindResource("BuildingIcon") as Geometry,
                Stretch = Stretch.Uniform
            };
            icon[!Shape.FillProperty] = new DynamicResourceExtension("GrayBrush");
            iconBox.Child = icon;
            imageHost.Children.Add(iconBox);

            // UniformToFill crops the picture to cover the frame, and ClipToBounds on the 86-high
            // frame hides what overflows.
            var image = new Image { Stretch = Stretch.UniformToFill };
            // The project's Id, not a path or URL, is what the converter turns into an image
            // source; if the resource lookup fails, the Id is bound with no converter.
            image.Bind(Image.SourceProperty, new Binding("Id")
            {
                Converter = this.FindResource("ProjectImageConverter") as IValueConverter
            });
            // High-quality interpolation smooths photos that are scaled down into the small frame.
            RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.HighQuality);
            imageHost.Children.Add(image);

            var nameText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            nameText.Classes.Add("BodyStrong");
            card.Children.Add(nameText);

            var addressText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            addressText.Bind(TextBlock.TextProperty, new Binding("Address"));
            addressText.Classes.Add("Meta");
            card.Children.Add(addressText);

            // The total takes its natural width in the Auto column on the right, and the block
            // count fills the rest.
            var totals = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            card.Children.Add(totals);

            var blocksText = new TextBlock();
            Grid.SetColumn(blocksText, 0);
            // With BlocksQty of 12 this shows "12 blocs".
            blocksText.Bind(TextBlock.TextProperty, new Binding("BlocksQty") { StringFormat = "{0} blocs" });
            blocksText.Classes.Add("Meta");
            totals.Children.Add(blocksText);

            var totalText = new TextBlock();
            Grid.SetColumn(totalText, 1);
            totalText.Bind(TextBlock.TextProperty, new Binding("OverAllTotal")
            {
                Converter = this.FindResource("CurrencyConverter") as IValueConverter
            });
            totalText.Classes.Add("BodyStrong");
            totals.Children.Add(totalText);

            var statusText = new TextBlock();
            // The markup extension is run with no service provider; its result is used as a
            // binding if it is one and otherwise as plain text, so both cases are handled below.
            var status = new LanguageLocalizeExtension(new Binding("CurrentProjectStatus")).ProvideValue(null!);
            if (status is IBinding statusBinding)
                statusText.Bind(TextBlock.TextProperty, statusBinding);
            else
                statusText.Text = status as string;
            statusText.Classes.Add("Meta");
            statusText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BlueBrush");
            card.Children.Add(statusText);

            // All bindings above resolve against whatever data context the card receives where it
            // is used.
            return card;
        }
    }
}
