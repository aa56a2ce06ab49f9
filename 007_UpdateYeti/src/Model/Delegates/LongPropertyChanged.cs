/*
 * Void handler signature carrying a single long value and no property name.
 */
namespace UpdateYeti.Model.Delegates
{
    internal delegate void LongPropertyChanged(long number);
}
