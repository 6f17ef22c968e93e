/// <summary>
/// A component that is written into save games (with JsonUtility) and restored when the game is loaded.
/// </summary>
public interface ISerializeComponent
{
}
