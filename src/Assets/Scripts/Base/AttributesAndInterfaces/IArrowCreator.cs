/// <summary>
/// An object providing arrow renderers for visualizations. Should provide at least one renderer.
/// </summary>
public interface IArrowCreator
{
    void OnCreateArrows(ArrowManager am);
}
