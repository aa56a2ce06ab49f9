/*
 * Handler signature naming an application by name and version strings, plus an
 * ApplicationSecurityLevel.
 */
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Delegates
{
    internal delegate void SoftwareSecurityStateSettingSaved( string applicationName, string applicationVersion, ApplicationSecurityLevel securityStateSetting );
}
