/*
 * Declares an empty public class with no members in the recommender namespace.
 */
namespace UpdateYeti.Model.Recommender
{
    public class SrConstants
    {
    }
}
