/*
 * Void handler signature carrying a single string and no property name.
 */
namespace UpdateYeti.Model.Delegates
{
    internal delegate void StringPropertyChanged( string str );
}
