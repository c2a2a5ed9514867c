/*
 * Builds in code the cells of one task row on the construction tasks page: a timeline marker, the
 * title, a link to the row's site and a start-to-end date range. Each builder makes new Avalonia
 * controls and binds them to the row's data context, keeping no state, so it can be called once
 * per row. Sizes, spacing and converters come from the page's resources through FindResource, and
 * since each result is cast without a null check, those resources must exist before any builder
 * runs.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views
{
    public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
    {
        /// <summary>
        /// The marker's horizontal position is its left margin, which the TimelineOffset converter
        /// computes from the row's LeftPercent and the current width of the element named Track.
        /// The margin is recomputed whenever either value changes, such as when the track is
        /// resized.
        /// </summary>
        private Control BuildTimelineMarker(INameScope? nameScope)
        {
            var marker = new Border
            {
                Width = 10,
                Height = 10,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = (CornerRadius)this.FindResource("CornerRadiusControl")!
            };
            marker.Bind(ToolTip.TipProperty, new Binding("Name"));
            marker.Bind(Border.BackgroundProperty, new DynamicResourceExtension("GrayForegroundBrush"));

            var offset = new MultiBinding
            {
                Converter = (IMultiValueConverter)this.FindResource("TimelineOffset")!
            };
            offset.Bindings.Add(new Binding("LeftPercent"));
            // The "#" path points to a named element rather than a data-context property, and it
            // is looked up in the name scope passed by the caller, held only weakly.
            offset.Bindings.Add(new Binding("#Track.Bounds.Width")
            {
                NameScope = new WeakReference<INameScope?>(nameScope)
            });
            marker.Bind(Layoutable.MarginProperty, offset);

            return marker;
        }

        private Control BuildRowTitle()
        {
            var title = new TextBlock();
            title.Classes.Add("RowTitle");
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.Bind(ToolTip.TipProperty, new Binding("Title"));
            return title;
        }

        private Control BuildSiteLink()
        {
            var siteLink = new Button();
            siteLink.Bind(Visual.IsVisibleProperty, new Binding("HasSite"));
            siteLink.Classes.Add("EntityLink");
            siteLink.HorizontalAlignment = HorizontalAlignment.Left;
            // Visibility and enablement are bound separately, so the link can show yet stay
            // disabled when HasSite is true but CanOpenSite is false.
            siteLink.Bind(InputElement.IsEnabledProperty, new Binding("CanOpenSite"));
            // The button's own data context is the row, so the command is taken from the enclosing
            // UserControl's data context instead.
            siteLink.Bind(Button.CommandProperty, new Binding("DataContext.OpenSiteCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // An empty binding passes the row itself as the command parameter, telling the command
            // which row's site to open.
            siteLink.Bind(Button.CommandParameterProperty, new Binding());

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = (double)this.FindResource("GapTight")!
            };
            siteLink.Content = content;

            var siteName = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            siteName.Classes.Add("Meta");
            siteName.Bind(TextBlock.TextProperty, new Binding("SiteName"));
            content.Children.Add(siteName);

            var originChip = new Border();
            originChip.Classes.Add("Chip");
            var originLabel = new TextBlock();
            originLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayBrush"));
            originLabel.Bind(TextBlock.TextProperty, new Binding("SiteOriginLabel"));
            originChip.Child = originLabel;
            content.Children.Add(originChip);

            return siteLink;
        }

        private Control BuildDateRange()
        {
            var dates = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                Spacing = (double)this.FindResource("GapTight")!
            };
            // When HasDates is false, the whole range, arrow included, is hidden.
            dates.Bind(Visual.IsVisibleProperty, new Binding("HasDates"));

            var start = new TextBlock();
            start.Classes.Add("RowMeta");
            start.Bind(TextBlock.TextProperty, new Binding("StartText"));
            dates.Children.Add(start);

            var arrow = new TextBlock { Text = "→" };
            arrow.Classes.Add("RowMeta");
            dates.Children.Add(arrow);

            var end = new TextBlock();
            end.Classes.Add("RowMeta");
            // The row supplies a resource key rather than a brush, and KeyToBrush turns that key
            // into the end date's color.
            end.Bind(TextBlock.ForegroundProperty, new Binding("EndBrushKey")
            {
                Converter = (IValueConverter)this.FindResource("KeyToBrush")!
            });
            end.Bind(TextBlock.TextProperty, new Binding("EndText"));
            dates.Children.Add(end);

            return dates;
        }
    }
}
