/// <summary>
/// Implemented by UxSingletonBehaviour, so its single instances can be told apart from other behaviours.
/// </summary>
public interface UxISingleton
{
}
