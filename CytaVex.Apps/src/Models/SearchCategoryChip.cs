using System.Collections.Generic;
using System.Linq;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Apps.Models
{
    /// <summary>
    /// One chip's worth of state above the search results: the
    /// category name, its count of matching rows, and whether it
    /// is selected.
    /// </summary>
    public sealed class SearchCategoryChip : ReactiveObject
    {
        public SearchCategoryChip(string key, int count, bool isSelected)
        {
            Key = key;
            Count = count;
            IsSelected = isSelected;
        }

        public string Key { get; }

        public int Count { get; }

        /// <summary>
        /// Count 3 gives "(3)". Count never changes, so new counts need new chips.
        /// </summary>
        public string CountText => $"({Count})";

        [Reactive]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Convenience factory: project the distinct categories of the
        /// current matches into chip models. Preserves the order in
        /// which categories were first seen.
        /// </summary>
        public static IReadOnlyList<SearchCategoryChip> From(
            IEnumerable<string> categories,
            string selected)
        {
            var counts = new Dictionary<string, int>();
            var order = new List<string>();
            // Null and empty categories are skipped and get no chip.
            foreach (var c in categories.Where(c => !string.IsNullOrEmpty(c)))
            {
                // The first sighting fixes a chip's position and later duplicates only raise its
                // count: ["B","A","B"] gives B(2), A(1).
                if (!counts.ContainsKey(c))
                {
                    counts[c] = 0;
                    order.Add(c);
                }
                counts[c]++;
            }

            // The ordinal comparison selects at most one chip. It selects none if selected matches
            // no key.
            return order.Select(key => new SearchCategoryChip(key, counts[key], key == selected)).ToList();
        }
    }
}
