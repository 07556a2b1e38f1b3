/*
 * Sorts an ObservableCollection in place through Move calls, so bound views see moves rather than
 * a rebuilt list.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    internal static class Extensions
    {
        public static void Sort<T>(this ObservableCollection<T> collection) where T : System.IComparable
        {
            var items = collection.OrderBy(x => x).ToList();

            for (int i = 0; i < items.Count(); i++)
            {
                // The index within the tail from i, plus i, gives the item's full position.
                collection.Move(collection.Skip(i).ToList().IndexOf(items[i]) + i, i);
            }
        }
    }
}
