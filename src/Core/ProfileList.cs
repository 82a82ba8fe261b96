/*
 * A named list type for profiles, used by BatchProfile.
 */
using System.Collections.Generic;

namespace belravo.Mobile.RAPISync.Core
{
    public class ProfileList : List<Profile>
    {
    }
}
