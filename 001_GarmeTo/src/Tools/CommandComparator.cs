using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GarmeTo.Tools
{
    public class CommandComparator<T> : IComparer<XElement>
    {
        /// <summary>
        /// Elements without a usable "order" count as 0.
        /// </summary>
        public int Compare(XElement x, XElement y)
        {
            int xOrder = 0, yOrder = 0;

            if (x.HasAttributes && x.Attribute("order") != null && !string.IsNullOrWhiteSpace(x.Attribute("order").Value)) // could be a case if you use <my-command...>yaxa</my-command> and order it by the saved command
            {
                int.TryParse(x.Attribute("order").Value, out xOrder);
            }

            if (y.HasAttributes && y.Attribute("order") != null && !string.IsNullOrWhiteSpace(y.Attribute("order").Value)) // could be a case if you use <my-command...>yaxa</my-command> and order it by the saved command
            {
                int.TryParse(y.Attribute("order").Value, out yOrder);
            }

            // Negative when x sorts first. For example, order 3 against order 1 gives 2, so x goes
            // after y.
            return xOrder - yOrder;
        }
    }
}
