/*
 * A named list type for store items.
 */
using System.Collections.Generic;

namespace belravo.Mobile.RAPISync.Core
{
    public class StoreItemList : List<StoreItem>
    {
    }
}
