/*
 * Values are implicit, Male 0, Female 1, Other 2; reordering would change them.
 */
namespace CytaVex.Enums
{
    public enum Sex
    {
        Male,
        Female,
        Other,
    }
}
