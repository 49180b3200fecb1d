/// <summary>
/// Empty RunEffect subclass; it declares no members of its own.
/// </summary>
public class CounterEffect : RunEffect
{
}
