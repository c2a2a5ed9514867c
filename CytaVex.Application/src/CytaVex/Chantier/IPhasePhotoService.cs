namespace CytaVex.Chantier;

/// <summary>
/// Photos de chantier par phase, datées et légendées.
/// </summary>
public interface IPhasePhotoService
{
    /// <summary>
    /// Photo content is loaded only when withContent is true.
    /// </summary>
    Task<List<PhasePhotoDto>> GetForPhaseAsync(Guid phaseId, bool withContent = false);
    /// <summary>
    /// Adds a photo with its file name, bytes and shooting date.
    /// </summary>
    Task<PhasePhotoDto> AddAsync(Guid phaseId, string fileName, byte[] content, DateTime takenOn, string? caption = null);
    /// <summary>
    /// Only the date and caption change; a null caption is passed as given.
    /// </summary>
    Task<PhasePhotoDto> UpdateAsync(Guid id, DateTime takenOn, string? caption);
    /// <summary>
    /// Deletes a photo.
    /// </summary>
    Task DeleteAsync(Guid id);
}
