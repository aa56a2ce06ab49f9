using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AlbeLix.Tools.Collections
{
    /// <summary>
    /// A list that tells bound views about added and removed items.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
        public ObservableList()
        {
        }

        public ObservableList(IEnumerable<T> items) : base(items)
        {
        }
    }
}
