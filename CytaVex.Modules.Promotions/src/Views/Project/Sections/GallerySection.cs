/*
 * Builds the pictures section in code: a bold localized title and an add button share one grid
 * cell above a PicturesGallery 160 high. The gallery and the button bind by path to Pictures,
 * PictureClickCommand and AddPictureCommand of whatever data context the section inherits. Each
 * localized text is bound when the extension returns a binding, and is otherwise set once as a
 * value.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Modules.Promotions.Views.Project.Sections;

/// <summary>
/// The pictures of a unit's panel: its gallery with « add a picture », bound to the panel's
/// Pictures, AddPictureCommand and PictureClickCommand.
/// </summary>
public class GallerySection : UserControl
{
    public GallerySection()
    {
        var title = new TextBlock { Classes = { "BodyStrong" } };
        var text = new LanguageLocalizeExtension("GalleryImgName").ProvideValue(null!);
        if (text is IBinding binding) title.Bind(TextBlock.TextProperty, binding); else title.Text = text as string;
        var add = new Button { HorizontalAlignment = HorizontalAlignment.Right };
        add.Bind(Button.CommandProperty, new Binding("AddPictureCommand"));
        var addText = new LanguageLocalizeExtension("GalleryBtnName").ProvideValue(null!);
        if (addText is IBinding addBinding) add.Bind(ContentProperty, addBinding); else add.Content = addText;
        var pictures = new PicturesGallery { Height = 160 };
        pictures.Bind(PicturesGallery.PicturesProperty, new Binding("Pictures"));
        pictures.Bind(PicturesGallery.PictureClickCommandProperty, new Binding("PictureClickCommand"));
        // The grid has no column definitions, so the title and the button overlap in one cell, and
        // the button's right alignment keeps them apart.
        Content = new StackPanel { Spacing = 8, Children = { new Grid { Children = { title, add } }, pictures } };
    }
}
