/// <summary>
/// Empty interface typing API results; callers cast to concrete entities.
/// </summary>
public interface IBaseResultEntity
{
}
