/*
 * Maps a data item and its index to the WPF brush that paints it.
 */
namespace CalleRel.CalleRel.PieChart
{
    using System.Windows.Media;

    public interface IColorSelector
    {
        Brush SelectBrush(object item, int index);
    }
}
