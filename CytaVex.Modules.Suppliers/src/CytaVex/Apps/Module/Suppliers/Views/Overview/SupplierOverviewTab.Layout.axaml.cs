/*
 * Builds the whole visual tree of the supplier overview tab in code and assigns it to Content when
 * InitializeLayout runs. A contact strip sits on top, and below it two equal columns hold cards:
 * company details, commercial terms and clients on the left, categories and bank accounts on the
 * right. Values come from three sources: bindings against the view model and its Supplier object,
 * resources read through Resource<T>, and localized text produced by Localized, which feeds
 * LanguageLocalizeExtension a small ValueTarget. Small factory methods build the repeated pieces
 * (cards, icons, labelled fields, list titles, empty states and gutter spacers), so each card only
 * supplies its own content.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Apps.Module.Suppliers.ViewModels.Overview;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

public partial class SupplierOverviewTab : ReactiveUserControl<SupplierOverviewTabViewModel>
{
    /// <summary>
    /// The cards are built first as locals and only then placed into the root grid. Each card's
    /// Grid.Row is fixed where it is created, so the row passed to CreateCard must match the row
    /// definitions of the column grid that later receives it. Name registration brackets the whole
    /// build: the scope is created first, and it is attached and completed only after Content is
    /// set.
    /// </summary>
    private void InitializeLayout()
    {
        Name = "SupplierOverviewTabWindow";
        // A fresh scope is used in which the control registers itself under its own Name, so a
        // lookup of SupplierOverviewTabWindow in this scope resolves to this control.
        var nameScope = new NameScope();
        nameScope.Register(Name, this);

        // Every StackPanel carrying the Field class, whether built by CreateInfoField or inline in
        // the terms card, takes its Spacing from GapTight. Because this is a style setter with a
        // dynamic resource, the spacing follows later changes to that resource, unlike the values
        // copied once through Resource<T>.
        Styles.Add(new Style(x => x.OfType<StackPanel>().Class("Field"))
        {
            Setters = { new Setter(StackPanel.SpacingProperty, new DynamicResourceExtension("GapTight")) }
        });

        // The contact strip is built inline rather than through CreateCard because it needs its
        // own padding, bottom margin and the CardBorderBrush border. It occupies row 0 of the root
        // grid, whose Auto height sizes to it. The address text trims with an ellipsis when the
        // strip runs out of width.
        var contactCard = new Border
        {
            [Grid.RowProperty] = 0,
            Margin = Resource<Thickness>("GapGroupBottom"),
            CornerRadius = Resource<CornerRadius>("CornerRadiusSurface"),
            Padding = Resource<Thickness>("PaddingComponent"),
            BorderThickness = Resource<Thickness>("BorderThin"),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("CardBorderBrush"),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = Resource<double>("GapSection"),
                Children =
                {
                    new StackPanel
                    {
                        // The icon and its text sit side by side, GapDefault apart, with the text
                        // centered vertically against the 18-unit icon.
                        Spacing = Resource<double>("GapDefault"),
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            CreateIcon("CallUnfilledIcon"),
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Supplier.Phone"),
                                Classes = { "Body" },
                                VerticalAlignment = VerticalAlignment.Center
                            }
                        }
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = Resource<double>("GapSection"),
                        Margin = Resource<Thickness>("GapTightLeft"),
                        Children =
                        {
                            new StackPanel
                            {
                                // The email group is wrapped in one more horizontal panel only to
                                // carry the GapTightLeft margin, which adds to the GapSection
                                // spacing between the three groups.
                                Spacing = Resource<double>("GapDefault"),
                                Orientation = Orientation.Horizontal,
                                Children =
                                {
                                    CreateIcon("EmailIcon"),
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("Supplier.Email"),
                                        Classes = { "Body" },
                                        VerticalAlignment = VerticalAlignment.Center
                                    }
                                }
                            }
                        }
                    },
                    new StackPanel
                    {
                        Spacing = Resource<double>("GapDefault"),
                        Orientation = Orientation.Horizontal,
                        Children =
                        {
                            CreateIcon("LocationUnfilledIcon"),
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Supplier.CompanyAddress"),
                                Classes = { "Body" },
                                VerticalAlignment = VerticalAlignment.Center,
                                TextTrimming = TextTrimming.CharacterEllipsis
                            }
                        }
                    }
                }
            }
        };

        // The company card goes in row 0 of the left column and is top-aligned, so it takes only
        // the height of its fields. The TVA flag is shown as two localized texts, Yes and No,
        // whose visibility is bound to Supplier.IsTvaApplicable and to its negation; for a true or
        // false value exactly one of them shows.
        var companyCard = CreateCard(0, VerticalAlignment.Top, new StackPanel
        {
            Spacing = Resource<double>("GapDefault"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = Resource<Thickness>("GapGroupAll"),
            Children =
            {
                Localized(new TextBlock
                {
                    Classes = { "SectionTitle" },
                    HorizontalAlignment = HorizontalAlignment.Left
                }, TextBlock.TextProperty, "CompanyInfo"),
                new StackPanel
                {
                    Spacing = Resource<double>("GapDefault"),
                    Children =
                    {
                        CreateInfoField("Nis", "Supplier.Nis"),
                        CreateInfoField("CompanyRegistrationNumber", "Supplier.CompantRegistrationNumber"),
                        CreateInfoField("Tva", "Supplier.Tva"),
                        new StackPanel
                        {
                            Classes = { "Field" },
                            Children =
                            {
                                Localized(new TextBlock
                                {
                                    Classes = { "Meta" },
                                    HorizontalAlignment = HorizontalAlignment.Left
                                }, TextBlock.TextProperty, "IsTvaApplicable"),
                                Localized(new TextBlock
                                {
                                    Classes = { "Body" },
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    [!Visual.IsVisibleProperty] = new Binding("Supplier.IsTvaApplicable")
                                }, TextBlock.TextProperty, "Yes"),
                                Localized(new TextBlock
                                {
                                    Classes = { "Body" },
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    [!Visual.IsVisibleProperty] = new Binding("!Supplier.IsTvaApplicable")
                                }, TextBlock.TextProperty, "No")
                            }
                        }
                    }
                }
            }
        });

        // The commercial terms card goes in row 2 of the left column, because row 1 is the 10-unit
        // gap. Its evaluation section is shown only while HasEvaluations is true. Its items use a
        // template typed to SupplierEvaluationRow, whereas the other lists use object.
        var termsCard = CreateCard(2, VerticalAlignment.Top, new StackPanel
        {
            Spacing = Resource<double>("GapDefault"),
            Margin = Resource<Thickness>("GapGroupAll"),
            Children =
            {
                new StackPanel
                {
                    // The heading row pairs the title with a status chip. The chip's background
                    // and text colour are bound to the StatusBgKey and StatusFgKey values through
                    // the KeyToBrush converter, and that converter is fetched once when the layout
                    // is built.
                    Orientation = Orientation.Horizontal,
                    Spacing = Resource<double>("GapDefault"),
                    Children =
                    {
                        Localized(new TextBlock
                        {
                            Classes = { "SectionTitle" },
                            VerticalAlignment = VerticalAlignment.Center
                        }, TextBlock.TextProperty, "CommercialTerms"),
                        new Border
                        {
                            Classes = { "Chip" },
                            [!Border.BackgroundProperty] = new Binding("StatusBgKey") { Converter = Resource<IValueConverter>("KeyToBrush") },
                            Child = new TextBlock
                            {
                                Classes = { "Micro" },
                                [!TextBlock.ForegroundProperty] = new Binding("StatusFgKey") { Converter = Resource<IValueConverter>("KeyToBrush") },
                                [!TextBlock.TextProperty] = new Binding("StatusLabel")
                            }
                        }
                    }
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                    Children =
                    {
                        new StackPanel
                        {
                            // Rating, payment terms and next follow-up share the three equal star
                            // columns, so each field gets a third of the card width. The rating
                            // source text wraps within its third instead of widening the column.
                            [Grid.ColumnProperty] = 0,
                            Classes = { "Field" },
                            Children =
                            {
                                Localized(new TextBlock { Classes = { "Meta" } }, TextBlock.TextProperty, "SupplierRating"),
                                new TextBlock
                                {
                                    Classes = { "Body" },
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("GoldBrush"),
                                    [!TextBlock.TextProperty] = new Binding("RatingText")
                                },
                                new TextBlock
                                {
                                    Classes = { "Micro" },
                                    TextWrapping = TextWrapping.Wrap,
                                    [!TextBlock.TextProperty] = new Binding("RatingSourceText")
                                }
                            }
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "Field" },
                            Children =
                            {
                                Localized(new TextBlock { Classes = { "Meta" } }, TextBlock.TextProperty, "PaymentTermsDays"),
                                new TextBlock
                                {
                                    Classes = { "Body" },
                                    [!TextBlock.TextProperty] = new Binding("PaymentTermsText")
                                }
                            }
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "Field" },
                            Children =
                            {
                                Localized(new TextBlock { Classes = { "Meta" } }, TextBlock.TextProperty, "NextFollowUp"),
                                new TextBlock
                                {
                                    Classes = { "Body" },
                                    [!TextBlock.TextProperty] = new Binding("NextFollowUpText")
                                }
                            }
                        }
                    }
                },
                new StackPanel
                {
                    Classes = { "Field" },
                    Children =
                    {
                        Localized(new TextBlock { Classes = { "Meta" } }, TextBlock.TextProperty, "ContractNotes"),
                        new TextBlock
                        {
                            Classes = { "Body" },
                            TextWrapping = TextWrapping.Wrap,
                            [!TextBlock.TextProperty] = new Binding("ContractNotesText")
                        }
                    }
                },
                new StackPanel
                {
                    Classes = { "Field" },
                    [!Visual.IsVisibleProperty] = new Binding("HasEvaluations"),
                    Children =
                    {
                        Localized(new TextBlock { Classes = { "Meta" } }, TextBlock.TextProperty, "SupplierEvaluations"),
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Evaluations"),
                            ItemTemplate = new FuncDataTemplate<SupplierEvaluationRow>((_, _) => CreateEvaluationItem())
                        }
                    }
                }
            }
        });

        // The clients card sits in row 4, the star row of the left column, and stretches to fill
        // whatever height is left below the other two cards. The list and its empty state share
        // one Panel, so they overlap in the same cell. The empty state shows when
        // "!ClientList.Count" is true: a Count of 0 negates to true and shows it, while a Count of
        // 3 negates to false and hides it.
        var clientsCard = CreateCard(4, VerticalAlignment.Stretch, new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = Resource<Thickness>("GapGroupAll"),
            Children =
            {
                CreateListTitle("Clients"),
                new Panel
                {
                    [Grid.RowProperty] = 1,
                    Children =
                    {
                        new ScrollViewer
                        {
                            // Horizontal scrolling is disabled, so items are measured against the
                            // available width, and the vertical bar appears only when needed. The
                            // negative right margin extends the viewer 16 units past the right
                            // edge of its cell, into the GapGroupAll margin of the card grid.
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Margin = new Thickness(0, 0, -16, 0),
                            Content = new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("ClientList"),
                                ItemsPanel = new FuncTemplate<Panel?>(CreateClientsPanel),
                                ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateClientItem())
                            }
                        },
                        CreateEmptyState("!ClientList.Count", "NoSupplierClientsTitle", "NoSupplierClientsDescription")
                    }
                }
            }
        });

        // The categories card sits in row 0 of the right column. The card, its inner grid and its
        // viewer are all top-aligned, so the card takes only the height its content needs, up to
        // the cap applied below.
        var categoriesCard = CreateCard(0, VerticalAlignment.Top, new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = Resource<Thickness>("GapGroupAll"),
            VerticalAlignment = VerticalAlignment.Top,
            RowDefinitions = new RowDefinitions("Auto,*"),
            Children =
            {
                CreateListTitle("Categories"),
                new Panel
                {
                    [Grid.RowProperty] = 1,
                    Children =
                    {
                        new ScrollViewer
                        {
                            // This viewer is top-aligned where the clients and bank account
                            // viewers stretch. It keeps the height of its items until the card's
                            // MaxHeight limits it, and from then on it scrolls vertically.
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Top,
                            Margin = new Thickness(0, 0, -16, 0),
                            Content = new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Supplier.Categories"),
                                ItemsPanel = new FuncTemplate<Panel?>(CreateCategoriesPanel),
                                ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateCategoryItem())
                            }
                        },
                        CreateEmptyState("!Supplier.Categories.Count", "NoCategoriesTitle", "NoCategoriesDescription")
                    }
                }
            }
        });
        // CreateCard has no height parameter, so the cap is set afterwards. With the card capped
        // at 250, the Auto row 0 of the right column never grows past that card height, and the
        // remainder goes to the star row holding the bank accounts.
        categoriesCard.MaxHeight = 250;

        // The bank accounts card sits in row 2, the star row of the right column, and stretches to
        // fill the height left under the categories card.
        var bankAccountsCard = CreateCard(2, VerticalAlignment.Stretch, new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = Resource<Thickness>("GapGroupAll"),
            Children =
            {
                CreateListTitle("BankAccounts"),
                new Panel
                {
                    [Grid.RowProperty] = 1,
                    Children =
                    {
                        new ScrollViewer
                        {
                            // This viewer uses the same scrolling setup as the clients list: no
                            // horizontal scrolling, an automatic vertical bar, and the 16-unit
                            // extension to the right.
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Margin = new Thickness(0, 0, -16, 0),
                            Content = new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Supplier.BankAccounts"),
                                ItemsPanel = new FuncTemplate<Panel?>(CreateBankAccountsPanel),
                                ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateBankAccountItem())
                            }
                        },
                        CreateEmptyState("!Supplier.BankAccounts.Count", "NoBankAccountsTitle", "NoBankAccountsDescription")
                    }
                }
            }
        });

        // The root grid gives the contact strip an Auto row and the two card columns the remaining
        // star row. The "*,10,*" columns split the width evenly around a fixed 10-unit gutter. For
        // example, 810 units of width after the outer margin become 400, 10 and 400.
        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = Resource<Thickness>("GapGroupXDefaultY"),
            Children =
            {
                contactCard,
                new Grid
                {
                    [Grid.RowProperty] = 1,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    ColumnDefinitions = new ColumnDefinitions("*,10,*"),
                    Children =
                    {
                        new Grid
                        {
                            // The left column's rows "Auto,10,Auto,10,*" hold the company card in
                            // row 0, the terms card in row 2 and the clients card in row 4, which
                            // takes the leftover height. A spacer fills only row 1.
                            [Grid.ColumnProperty] = 0,
                            RowDefinitions = new RowDefinitions("Auto,10,Auto,10,*"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Children =
                            {
                                companyCard,
                                termsCard,
                                clientsCard,
                                CreateSpacer(Grid.RowProperty, 1)
                            }
                        },
                        new Grid
                        {
                            [Grid.ColumnProperty] = 2,
                            RowDefinitions = new RowDefinitions("Auto,10,*"),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Children =
                            {
                                categoriesCard,
                                bankAccountsCard,
                                CreateSpacer(Grid.RowProperty, 1)
                            }
                        },
                        CreateSpacer(Grid.ColumnProperty, 1)
                    }
                }
            }
        };

        // The scope is attached to this control only once the whole tree exists. Complete marks
        // registration as finished, so any name must be registered before this point.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The geometry is read once by key, and the Viewbox scales the path uniformly to a fixed
    /// height of 18. If the key is not found, Resource returns null, so Data is null and nothing is
    /// drawn. The fill follows the dynamic BlackCloseToBlueBrush resource.
    /// </summary>
    private Control CreateIcon(string geometryKey) => new Viewbox
    {
        Height = 18,
        VerticalAlignment = VerticalAlignment.Center,
        Child = new Path
        {
            Data = Resource<Geometry>(geometryKey),
            Stretch = Stretch.Uniform,
            [!Shape.FillProperty] = new DynamicResourceExtension("BlackCloseToBlueBrush")
        }
    };

    /// <summary>
    /// Every card built here is a bordered, horizontally stretched Border in the given grid row. It
    /// has no padding of its own, so each child supplies its inner spacing through the GapGroupAll
    /// margin. The corner radius and border thickness are copied once, while the border brush
    /// tracks DefaultBorderBrush dynamically.
    /// </summary>
    private Border CreateCard(int row, VerticalAlignment verticalAlignment, Control child) => new Border
    {
        [Grid.RowProperty] = row,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = verticalAlignment,
        CornerRadius = Resource<CornerRadius>("CornerRadiusSurface"),
        BorderThickness = Resource<Thickness>("BorderThin"),
        [!Border.BorderBrushProperty] = new DynamicResourceExtension("DefaultBorderBrush"),
        Child = child
    };

    /// <summary>
    /// Pairs a localized label, found by labelKey, with a value bound to valuePath relative to the
    /// current DataContext. The value passes through the converter found under OrDash before it is
    /// displayed.
    /// </summary>
    private StackPanel CreateInfoField(string labelKey, string valuePath) => new StackPanel
    {
        Classes = { "Field" },
        Children =
        {
            Localized(new TextBlock
            {
                Classes = { "Meta" },
                HorizontalAlignment = HorizontalAlignment.Left
            }, TextBlock.TextProperty, labelKey),
            new TextBlock
            {
                Classes = { "Body" },
                [!TextBlock.TextProperty] = new Binding(valuePath) { Converter = Resource<IValueConverter>("OrDash") },
                HorizontalAlignment = HorizontalAlignment.Left
            }
        }
    };

    /// <summary>
    /// The title goes in row 0 of a card's "Auto,*" grid, leaving row 1 for the list and its empty
    /// state.
    /// </summary>
    private TextBlock CreateListTitle(string titleKey) => Localized(new TextBlock
    {
        [Grid.RowProperty] = 0,
        Classes = { "SectionTitle" },
        HorizontalAlignment = HorizontalAlignment.Left,
        Margin = Resource<Thickness>("GapDefaultBottom")
    }, TextBlock.TextProperty, titleKey);

    /// <summary>
    /// The three empty states share the same loading and error bindings: IsLoading is true while
    /// the view model's IsLoaded is false, and Error follows LoadErrorText. They differ only in the
    /// visibility path and in the two text keys.
    /// </summary>
    private static EmptyState CreateEmptyState(string isVisiblePath, string titleKey, string descriptionKey)
    {
        var emptyState = new EmptyState
        {
            [!EmptyState.IsLoadingProperty] = new Binding("!IsLoaded"),
            [!EmptyState.ErrorProperty] = new Binding("LoadErrorText"),
            VerticalAlignment = VerticalAlignment.Center,
            [!Visual.IsVisibleProperty] = new Binding(isVisiblePath)
        };
        // The message and hint are set through Localized, which either binds them or sets them
        // once, depending on what the localization extension returns.
        Localized(emptyState, EmptyState.MessageProperty, titleKey);
        Localized(emptyState, EmptyState.HintProperty, descriptionKey);
        return emptyState;
    }

    /// <summary>
    /// The position argument is Grid.RowProperty or Grid.ColumnProperty, and index names the gutter
    /// cell, which is 1 at every call here. The spacer stretches over that whole cell and paints it
    /// with a fixed brush built from a literal colour value rather than a theme resource.
    /// </summary>
    private static Grid CreateSpacer(AvaloniaProperty position, int index) => new Grid
    {
        [position] = index,
        Background = new ImmutableSolidColorBrush(0x00FFFFFF),
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch
    };

    /// <summary>
    /// Resolves a resource in two stages and copies the value at call time, so later resource
    /// changes do not reach it. A key that is missing, or that holds a value of another type in
    /// both places, yields the default. For example, Resource&lt;double&gt;("GapDefault") returns
    /// 0.0 if neither lookup finds a double.
    /// </summary>
    private T Resource<T>(string key)
    {
        // The first stage searches the resource scope reachable from this control. A found value
        // of the wrong type does not stop the search and falls through to the application stage.
        if (this.TryFindResource(key, out var value) && value is T local)
            return local;
        // When Application.Current is null, the application stage is skipped entirely.
        if (Application.Current is { } application && application.TryFindResource(key, out value) && value is T global)
            return global;
        // The default is null for reference types such as Geometry or IValueConverter and the zero
        // value for structs such as Thickness. No caller here checks for it.
        return default!;
    }

    /// <summary>
    /// Resolves a localization key for one property of the target and applies the result.
    /// </summary>
    private static T Localized<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        // The ValueTarget lets the extension discover which object and property it is providing a
        // value for, through IProvideValueTarget.
        var value = new LanguageLocalizeExtension(key).ProvideValue(new ValueTarget(target, property));
        // A binding is attached so the property follows the binding's updates. Any other value is
        // set once.
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
        // Returning the target lets calls nest directly inside object and collection initializers,
        // as the cards do. CreateEmptyState ignores the return value.
        return target;
    }

    /// <summary>
    /// A minimal service provider that exists only to hand a target object and property to a markup
    /// extension.
    /// </summary>
    private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
    {
        /// <summary>
        /// Stores both arguments as given, without checking them.
        /// </summary>
        public ValueTarget(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Only a request for IProvideValueTarget is answered, with this instance itself. A request
        /// for any other service gets null.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
