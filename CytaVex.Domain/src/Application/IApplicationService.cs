namespace CytaVex;

/// <summary>
/// Marker of the application services the modules resolve from the container.
/// </summary>
public interface IApplicationService
{
}
