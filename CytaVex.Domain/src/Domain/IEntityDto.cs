/*
 * Gives a DTO a readable and writable Id of any key type.
 */
namespace CytaVex.Domain
{
    public interface IEntityDto<TKey>
    {
        TKey Id { get; set; }
    }
}
