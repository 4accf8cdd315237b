/*
 * Filter is a stored text criterion on one column of a codebook, and Matches looks for its text in
 * the item's value of that column. FastFilter wraps a Filter so that a list shows its name.
 * FilterManager reads the Filter table of its DBEngine and keeps the filters of one codebook. It
 * deletes a filter by removing it from that table and saving the table.
 */
namespace Quaretix.InShop.Designer.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.DatabaseLayer;

    public class Filter
    {
        public string Name { get; set; }

        public string Codebook { get; set; }

        public string Column { get; set; }

        public string Text { get; set; }

        public bool BuiltIn { get; set; }

        public bool Matches(IInShopItem item)
        {
            object value = item.GetValue(Column);
            // A null value never matches, and a null Text counts as empty, so it matches any
            // non-null value. The search ignores case in the current culture, so "PODLAŽÍ" is
            // found in "Nadzemní podlaží".
            return value != null && value.ToString().IndexOf(Text ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    public class FastFilter
    {
        public FastFilter(Filter filter)
        {
            Filter = filter;
        }

        public Filter Filter { get; private set; }

        public string Name { get { return Filter.Name; } }

        public bool BuiltIn { get { return Filter.BuiltIn; } }

        public override string ToString()
        {
            return Name;
        }
    }

    public class FilterManager
    {
        private readonly DBEngine engine;

        public FilterManager(DBEngine engine)
        {
            this.engine = engine;
        }

        public List<Filter> GetFilters(string codebook)
        {
            // Codebook names are compared with ==, so case matters, and a null name selects the
            // filters whose Codebook is null.
            return engine.GetTable(typeof(Filter), false).Cast<Filter>().Where(filter => filter.Codebook == codebook).ToList();
        }

        public void DeleteFilter(Filter filter)
        {
            engine.GetTable(typeof(Filter), false).Remove(filter);
            engine.SaveTable(typeof(Filter));
        }
    }
}
