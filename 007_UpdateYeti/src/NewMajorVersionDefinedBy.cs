/*
 * Public enum with three members, implicitly 0, 1 and 2 as declared.
 */
namespace UpdateYeti
{
    public enum NewMajorVersionDefinedBy
    {
        HigherMajorVersionNumber,
        HigherAppYear,
        HigherAppYearAndMajorVersionNumber
    }
}
