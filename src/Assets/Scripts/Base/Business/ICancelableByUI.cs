/**
 * Container for an action that can be cancelled by the user
 */
public interface ICancelableByUI
{
    void Cancel();
}
