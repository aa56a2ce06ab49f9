/*
 * Void handler signature whose only argument is an int named numberOfUpdates.
 */
namespace UpdateYeti.Model.Delegates
{
    internal delegate void NumberOfUpdatesChanged(int numberOfUpdates);
}
