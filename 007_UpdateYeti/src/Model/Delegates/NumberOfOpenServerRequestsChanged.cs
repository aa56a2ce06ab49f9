/*
 * Void handler signature carrying one int value and nothing else.
 */
namespace UpdateYeti.Model.Delegates
{
    internal delegate void NumberOfOpenServerRequestsChanged( int number );
}
