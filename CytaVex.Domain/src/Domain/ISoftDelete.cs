/*
 * A settable IsDeleted flag, the one IRepository.HardDeleteAsync goes around.
 */
namespace CytaVex.Domain
{
    public interface ISoftDelete
    {
        bool IsDeleted { get; set; }
    }
}
