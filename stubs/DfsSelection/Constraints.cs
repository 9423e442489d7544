// Stand-in for LANNOLOR.Generic.DfsSelection.Constraints (the maker's dfs selection library, not to be had):
// what a dfs file selection asks for.
using System.Collections.Generic;

namespace LANNOLOR.Generic.DfsSelection.Constraints
{
    /// <summary>A request for one item of a given number of spatial dimensions.</summary>
    public class ItemRequest
    {
        /// <summary>Spatial dimensions the item must have (a dfs2 item has 2).</summary>
        public int Dimensions { get; set; }

        /// <summary>What the item is for, shown to the user.</summary>
        public string SelectionDescr { get; set; }
    }

    /// <summary>The item requests of a dfs file selection.</summary>
    public class Constraints
    {
        private readonly List<ItemRequest> _itemRequests = new List<ItemRequest>();

        public Constraints()
        {
        }

        public IList<ItemRequest> ItemRequests
        {
            get { return this._itemRequests.AsReadOnly(); }
        }

        public ItemRequest AddItemRequest()
        {
            var request = new ItemRequest();
            this._itemRequests.Add(request);
            return request;
        }
    }
}
