/*
 * Declares a contract that maps a data item and its index to a WPF Brush.
 */
using System.Windows.Media;

namespace CalleRel.CalleRel.PieChart
{
    public interface IColorSelector
    {
        Brush SelectBrush(object item, int index);
    }
}
