/// <summary>
/// A bite: a SideSlash that hits every entity of another faction in a box in front of the entity,
/// once per bite. The Minotaurus bites as the wind-up of its charge.
/// </summary>
public class Chomp : SideSlash
{
}
