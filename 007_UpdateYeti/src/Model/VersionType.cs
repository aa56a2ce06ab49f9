/*
 * Public enum of three members, implicitly valued 0 to 2 in order.
 */
namespace UpdateYeti.Model
{
    public enum VersionType { UpdateYeti, PriviVio, SR }
}
