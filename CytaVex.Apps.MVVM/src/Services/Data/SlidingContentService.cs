/*
 * Keeps at most two stacked sliding panels, each tied to a TaskCompletionSource. An open call
 * raises OpenSlidingContentEvent with the content for the host view, then awaits until
 * CloseSlidingContent completes the source with a result. The first panel occupies the lower level
 * and a panel opened over it the top level; closing always releases the top level first. The
 * caller of an open gets the object passed to the close, cast to its type argument, or null when
 * the panel was displaced or refused.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Models;

namespace CytaVex.Apps.MVVM.Services.Data;

public class SlidingContentService
{
    public static SlidingContentService Instance { get; } = new SlidingContentService();
    /// <summary>
    /// Lower level: its source and content type, null while free; the type lets a second open of
    /// the same view-model type be refused.
    /// </summary>
    private TaskCompletionSource<object?>? _tcs;
    private Type? _tcsObjectType;
    private TaskCompletionSource<object?>? _tcsTop;
    private Type? _tcsTopObjectType;

    public event EventHandler<SlidingContent>? OpenSlidingContentEvent;

    /// <summary>
    /// False while both levels are taken: a further panel would not open.
    /// </summary>
    public bool CanOpen => _tcs is null || _tcsTop is null;

    /// <summary>
    /// Callers name the panel's options in several ways: <paramref name="closeOnBlur"/> is the
    /// same as <paramref name="isCloseWithDoubleTabOfOutsideContent"/>; the other flags are taken
    /// and have no effect on the two-level panel host.
    /// </summary>
    public Task<object?> OpenSlidingContentAsync(object contentVm, bool closePrevious = false,
        bool isHorizontallyStretched = false, bool isCloseWithDoubleTabOfOutsideContent = false,
        bool keepHistory = false, bool isConnectedObservableCollection = false, bool isModal = false,
        bool closeOnBlur = false) =>
        OpenSlidingContentAsync<object>(contentVm, closePrevious, isHorizontallyStretched,
            isCloseWithDoubleTabOfOutsideContent || closeOnBlur);

    public async Task<T?> OpenSlidingContentAsync<T>(object contentVm, bool closePrevious = false,
        bool isHorizontallyStretched = false, bool isCloseWithDoubleTabOfOutsideContent = false,
        bool keepHistory = false, bool isMain = false, bool hasOverlayHeader = false,
        bool toFocusFirstControl = false, bool isBottomMenuOpen = false, bool hasCarousel = false,
        bool isRightSliding = false, bool hasRightSlidingPadding = false)
        where T : class
    {
        // avoid openning same dialog twice
        if ((_tcs is not null && _tcsObjectType == contentVm.GetType()) ||
            (_tcsTop is not null && _tcsTopObjectType == contentVm.GetType()))
            return null;

        // With both levels taken, the top panel's caller gets null and the new panel takes the
        // top; with one, that panel's caller gets null and the new one replaces it at the lower
        // level. No CloseSlidingContentEvent is raised on this path.
        if (closePrevious)
        {
            if (_tcsTop is not null)
            {
                _tcsTop?.SetResult(null);
                _tcsTop = null;
                _tcsTopObjectType = null;
            }
            else if (_tcs is not null)
            {
                _tcs?.SetResult(null);
                _tcs = null;
                _tcsObjectType = null;
            }
        }

        // Reached only without closePrevious: a third panel is refused with null and no event is
        // raised.
        if (_tcs is not null && _tcsTop is not null) // close from the inside only the first level dialog
            return null;

        if (_tcs is not null && _tcsTop is null) // the first level dialog is opened
        {
            _tcsTop = new TaskCompletionSource<object?>();
            _tcsTopObjectType = contentVm.GetType();
            OpenSlidingContentEvent?.Invoke(this,
                new SlidingContent { ContentVm = contentVm, IsHorizontallyStretched = isHorizontallyStretched, IsCloseWithDoubleTabOfOutsideContent = isCloseWithDoubleTabOfOutsideContent });

            var tcsTop = _tcsTop;
            var topResult = await tcsTop.Task;
            // The level is cleared only if it still holds this panel's source, so a panel opened
            // there after the close is kept.
            if (_tcsTop == tcsTop)
            {
                _tcsTop = null;
                _tcsTopObjectType = null;
            }

            // A result that is not a T comes back as null.
            return topResult as T;
        }
        else //initial state
        {
            _tcs = new TaskCompletionSource<object?>();
            _tcsObjectType = contentVm.GetType();
            OpenSlidingContentEvent?.Invoke(this,
                new SlidingContent { ContentVm = contentVm, IsHorizontallyStretched = isHorizontallyStretched, IsCloseWithDoubleTabOfOutsideContent = isCloseWithDoubleTabOfOutsideContent });

            var tcs = _tcs;
            var result = await tcs.Task;
            if (_tcs == tcs)
            {
                _tcs = null;
                _tcsObjectType = null;
            }

            return result as T;
        }
    }

    public event EventHandler? CloseSlidingContentEvent;

    /// <summary>
    /// Completes the top level if it is taken, else the lower one, with the given object as the
    /// awaiting open's result; the close event fires before that.
    /// </summary>
    public void CloseSlidingContent<T>(T slidingContentVm = null) where T : class
    {
        if (_tcs is null && _tcsTop is null) // already closed
            return;

        CloseSlidingContentEvent?.Invoke(this, EventArgs.Empty);

        if (_tcsTop is null)
        {
            _tcs?.SetResult(slidingContentVm);
            _tcs = null;
            _tcsObjectType = null;
        }
        else
        {
            _tcsTop?.SetResult(slidingContentVm);
            _tcsTop = null;
            _tcsTopObjectType = null;
        }
    }
}
