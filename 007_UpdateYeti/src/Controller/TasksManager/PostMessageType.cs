/*
 * Internal enum of two members, implicitly valued 0 and 1 in declared order.
 */
namespace UpdateYeti.Controller.TasksManager
{
    internal enum PostMessageType
    {
        SendSoftwareInfosStep1,
        SendInformationAboutUnknownSoftware
    }
}
