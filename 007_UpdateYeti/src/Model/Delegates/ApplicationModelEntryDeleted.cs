/*
 * Internal void handler signature whose only argument is one ApplicationModel.
 */
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Delegates
{
    internal delegate void ApplicationModelEntryDeleted( ApplicationModel deletedApplicationModelEntry );
}
