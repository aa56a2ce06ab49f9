namespace AlbeLix.Models.Enums {
    /// <summary>
    /// Values are spaced out and ordered from lowest to highest tier, so numeric comparisons
    /// between tiers stay meaningful and new tiers can be inserted without renumbering.
    /// </summary>
    public enum LicenseTypeEnum {
        /// <summary>
        /// 50
        /// </summary>
        BETA = 50,
        /// <summary>
        /// 100
        /// </summary>
        FREE = 100,
        /// <summary>
        /// 200
        /// </summary>
        TEST = 200,
        /// <summary>
        /// 300
        /// </summary>
        LITE = 300,
        /// <summary>
        /// 310
        /// </summary>
        CB = 310,
        /// <summary>
        /// 320
        /// </summary>
        LITEPLUS = 320,
        /// <summary>
        /// 330
        /// </summary>
        WindowsLoadSuite = 330,
        /// <summary>
        /// 400
        /// </summary>
        FULL = 400,
        /// <summary>
        /// 500
        /// </summary>
        PLATINUM = 500,
        /// <summary>
        /// 1000
        /// </summary>
        INTERNAL = 1000
    }
}
