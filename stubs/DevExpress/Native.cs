// Stand-in for the IsEmpty extension of DevExpress.XtraPrinting.Native that the licence code calls on lists and
// strings: true when the sequence holds no element.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.XtraPrinting.Native
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return !items.Any();
        }
    }
}
