/// <summary>
/// Thrown when game data is malformed, such as a texture atlas plist without frames.
/// </summary>
public class DebugException : System.Exception
{
    public DebugException(string message) : base(message) { }
}
