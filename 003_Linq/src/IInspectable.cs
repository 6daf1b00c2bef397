/// <summary>
/// An object that the Ux inspector can draw; IInspectableExtension gives it the inspect methods.
/// </summary>
public interface IInspectable
{
}
