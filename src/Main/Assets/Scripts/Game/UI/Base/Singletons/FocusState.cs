/// <summary>
/// Shared flag holding the application's last reported focus; true before any report.
/// </summary>
public static class FocusState
{
	public static bool Active = true;
}
