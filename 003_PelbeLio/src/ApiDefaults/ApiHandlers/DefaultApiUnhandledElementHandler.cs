using System.Xml.Linq;
using static AlbeLix.Tools.Application.Static;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// Logs a command that no handler knows.
    /// </summary>
    public class DefaultApiUnhandledElementHandler
    {
        public void UnhandledElement(object sender, XElement xml)
        {
            Logger.Log("Unhandled API command: " + xml.Name);
        }
    }
}
