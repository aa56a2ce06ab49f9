/*
 * Void handler signature that passes the affected ApplicationModel as its only argument.
 */
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Delegates
{
    internal delegate void ApplicationModelEntrySecurityStateChanged( ApplicationModel changedApplicationModelEntry );
}
