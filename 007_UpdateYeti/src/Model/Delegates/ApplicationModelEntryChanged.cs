/*
 * Public handler signature for one ApplicationModel; the other delegates here are internal.
 */
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Delegates
{
    public delegate void ApplicationModelEntryChanged( ApplicationModel changedApplicationModelEntry );
}
