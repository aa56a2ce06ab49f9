using System;
using static AlbeLix.Tools.Application.Static;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    /// <summary>
    /// Logs that all commands of an API answer were handled.
    /// </summary>
    public class DefaultApiResponseHandled
    {
        public void Handled(object sender, EventArgs e)
        {
            Logger.Log("API response handled");
        }
    }
}
