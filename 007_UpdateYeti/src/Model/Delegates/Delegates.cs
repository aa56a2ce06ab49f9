/*
 * Declares callback signatures that report changes to the application list, to single
 * ApplicationModel entries, and to plain values such as counts and strings. Only
 * ApplicationModelEntryChanged is public; the rest are visible inside this assembly only.
 */
namespace UpdateYeti.Model.Delegates
{
    using System.Collections.Generic;

    using UpdateYeti.Model.Software;

    internal delegate void ApplicationAddedToApplicationList(ApplicationModel applicationModel);
    internal delegate void ApplicationListChanged(List<ApplicationModel> applicationList);
    public delegate void ApplicationModelEntryChanged(ApplicationModel changedApplicationModelEnry);
    internal delegate void ApplicationModelEntryDeleted(ApplicationModel deletedApplicationModelEnry);
    internal delegate void ApplicationModelEntrySecurityStateChanged(ApplicationModel deletedApplicationModelEnry);

    /// <summary>
    /// These carry just the new value, so a handler must know from its subscription which property
    /// changed.
    /// </summary>
    internal delegate void LongPropertyChanged(long number);
    internal delegate void NumberOfOpenServerRequestsChanged(int number);
    internal delegate void NumberOfUpdatesChanged(int numberOfUpdates);

    internal delegate void StringPropertyChanged(string str);

    /// <summary>
    /// The name and version strings identify the application whose saved security level is passed
    /// along.
    /// </summary>
    internal delegate void SoftwareSecurityStateSettingSaved(string applicationName, string applicationVersion, ApplicationSecurityLevel securityStateSetting);
}
