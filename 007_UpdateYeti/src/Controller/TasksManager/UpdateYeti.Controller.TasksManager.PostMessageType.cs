/*
 * Names two kinds of post message, with implicit values 0 and 1.
 */
namespace UpdateYeti.Controller.TasksManager
{
    internal enum PostMessageType
    {
        SendSoftwareInfosStep1,
        SendInformationAboutUnknownSoftware
    }
}
