namespace AlbeLix.Models.Social {
   


    /// <summary>
    /// The different social networks ABC supports
    /// </summary>
    public enum SocialNetwork {
        /// <summary>
        /// No explicit values, so reordering or inserting members changes the stored integers.
        /// </summary>
        Facebook,
        Twitter,
        GooglePlus,
        Tumblr
    }
}
