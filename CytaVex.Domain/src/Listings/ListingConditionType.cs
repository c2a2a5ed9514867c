/*
 * Condition of a listed property, from New (0) to ToRenovate (3).
 */
namespace CytaVex.Listings;

public enum ListingConditionType
{
    New = 0,
    Good = 1,
    ToRefresh = 2,
    ToRenovate = 3,
}
