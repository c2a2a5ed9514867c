/*
 * Title, description and selection of one banner slide; each setter raises change notifications
 * for bindings.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Apps.Models
{
    public class SlidingBanner : ReactiveObject
    {
        [Reactive]
        public string Title { get; set; }
        [Reactive]
        public string Description { get; set; }
        [Reactive]
        public bool IsSelected { get; set; }
    }
}
