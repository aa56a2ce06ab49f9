/*
 * Void handler signature that receives a single ApplicationModel as its only argument.
 */
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Delegates
{
    internal delegate void ApplicationAddedToApplicationList( ApplicationModel applicationModel );
}
