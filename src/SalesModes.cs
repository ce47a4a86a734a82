/*
 * Two sales modes; FreeWithAds is zero and so is the default value.
 */
namespace TorlaDex
{
    public enum SalesModes
    {
        FreeWithAds,
        LimitedFreeVersion
    }
}
