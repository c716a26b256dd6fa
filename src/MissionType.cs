/// <summary>
/// The kinds of missions under Resources/Missions.
/// </summary>
public enum MissionType
{
    Dialog,
    Story,
    Item
}
