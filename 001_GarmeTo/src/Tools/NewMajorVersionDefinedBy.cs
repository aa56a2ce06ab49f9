using System;

namespace GarmeTo.Tools
{
    /// <summary>
    /// Mostly used for hotfixes in the garmeTo (not to be confused with GarmeTo!)
    /// 
    /// e.g. For a 5 year subscription with free updates a new major version means the first number of the major version increases. These big updates are asked to be offered for a new price after the subscriptionends.
    ///      Macnh others do it different: Hotfixes or updates are checked by the editionyear and the main version e.g. 
    ///      You purchase Software 2007 V 3. Then subscription allow you to run Software V 3 until 2009. All updates that are made before 2009 (December) would be free, like the 3.01 to 3.05 update. HF3 is still the latest version, which could be run.
    ///      In 2010 one can get the latest version Software 2010 V3. The subscription allows to run this Version until 2012. 
    /// </summary>
    public enum NewMajorVersionDefinedBy
    {
        // e.g. Subscription allow you to use Software until 2009. With update 3.01 this version is not more available, because the version is 3.01 and not 3.
        HigherMajorVersionNumber = 0,

        // e.g. Subscription allow you to use Software until 2009. With update 2010_1.0 this version is not more available, because the year is not 2009.
        HigherAppYear = 1,

        // e.g. Subscription allow you to use Software until 2009 "2008_1.3". With update 2010_1.02 you have to purchase a lifetime update or a new subscription
        HigherAppYearAndMajorVersionNumber = 2
    }
}
