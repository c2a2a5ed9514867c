using Microsoft.EntityFrameworkCore;

namespace CytaVex.Infrastructure;

/// <summary>
/// Fragment of the EF model contributed by a block.
/// </summary>
public interface IDbModelContributor
{
    /// <summary>
    /// Called while the shared EF model is built; the block adds only its own types.
    /// </summary>
    void ConfigureModel(ModelBuilder modelBuilder);
}
