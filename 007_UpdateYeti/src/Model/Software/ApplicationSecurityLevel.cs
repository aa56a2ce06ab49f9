/*
 * Three public members, implicitly valued 0, 1 and 2 in declared order.
 */
namespace UpdateYeti.Model.Software
{
    public enum ApplicationSecurityLevel
    {
        SendAndUpdate,
        SendAndNoUpdate,
        NoSendingAndNoUpdate
    }
}
