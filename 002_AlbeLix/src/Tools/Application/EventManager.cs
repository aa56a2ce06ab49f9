namespace AlbeLix.Tools.Application
{
    /// <summary>
    /// The application's event service, kept in Static.EventManager; it offers no events yet.
    /// </summary>
    public class EventManager
    {
    }
}
