/*
 * One search result row: a page name with an optional prefix, its category, and the async action
 * to run on it. The action receives the item itself, so one delegate can serve many rows.
 */
using System.Threading.Tasks;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System;

namespace CytaVex.Apps.Models
{
    public class SearchItemModel : ReactiveObject
    {
        public SearchItemModel(string pageName, string category, Func<SearchItemModel,Task> searchItemAction, string pagePrefix = "")
        {
            PagePrefix = pagePrefix;
            PageName = pageName;
            Category = category;
            SearchItemAction = searchItemAction;
        }

        [Reactive]
        public string PagePrefix { get; set; }

        [Reactive]
        public string PageName { get; set; }

        public string Category { get; }

        /// <summary>
        /// Set only through an object initializer; the constructor leaves it null.
        /// </summary>
        public Type PageViewModelType { get; init; }

        public Func<SearchItemModel,Task> SearchItemAction { get; set; }
    }
}
