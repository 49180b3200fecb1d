/// <summary>
/// An empty RunEffect subclass that declares no members of its own.
/// </summary>
public class DoubleSwingEffect : RunEffect
{
}
