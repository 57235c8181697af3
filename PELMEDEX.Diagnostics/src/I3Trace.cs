using System.Collections;
using System.Text;

namespace PELMEDEX.Diagnostics
{
    public static class I3Trace
    {
        /// <summary>
        /// Lists the items as "[a, b, c]"; null items print as "(null)".
        /// </summary>
        public static string format_collection(IEnumerable items)
        {
            if (items == null) return "(null)";
            var sb = new StringBuilder("[");
            bool first = true;
            foreach (var item in items)
            {
                if (!first) sb.Append(", ");
                sb.Append(item == null ? "(null)" : item.ToString());
                first = false;
            }
            return sb.Append(']').ToString();
        }
    }
}
