/// <summary>
/// Attach this to a gameobject with a image to set up pagination
///
/// Copy another Page Selection Client if you have any ideas how to structure this better
/// </summary>
public interface IPageSelectionClient
{
    /// <summary>
    /// Return the number of buttons that should be generated
    /// </summary>
    /// <returns></returns>
    int NumberOfPages();

    /// <summary>
    /// This is called to move to a specific page
    /// </summary>
    /// <param name="i"></param>
    void ShowPage(int i);
}
