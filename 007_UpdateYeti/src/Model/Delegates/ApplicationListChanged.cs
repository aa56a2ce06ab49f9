/*
 * Handler signature receiving a whole List of ApplicationModel rather than one entry.
 */
using System.Collections.Generic;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Delegates
{
    internal delegate void ApplicationListChanged( List<ApplicationModel> applicationList );
}
