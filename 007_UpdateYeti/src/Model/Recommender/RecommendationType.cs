/*
 * Numbers recommendation kinds from 1, each tagged with a lowercase Description text, so the
 * default value 0 matches no member.
 */
namespace UpdateYeti.Model.Recommender
{
    using System.ComponentModel;

    public enum RecommendationType
    {
        [Description("promo")]
        Promo = 1,
        [Description("tipp")]
        Tipp = 2,
        [Description("update ")]
        Update = 3
    }
}
