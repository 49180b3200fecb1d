/// <summary>
/// Adds no behaviour of its own: every RunEffect hook keeps its base default, so activation only
/// stores the context.
/// </summary>
public class ReflectEffect : RunEffect { }
