/// <summary>
/// A cutscene command, updated every frame until it has finished.
/// </summary>
public interface ICommand
{
    bool FinsihedCommand();
    void UpdateCommand();
}
