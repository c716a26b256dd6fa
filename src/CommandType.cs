/// <summary>
/// The kinds of cutscene commands.
/// </summary>
public enum CommandType
{
    Move,
    Dialog,
    CameraPoint,
    CameraPointAdvanced
}
