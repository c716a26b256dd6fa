/// <summary>
/// A flyer's dive: a JumpAttack whose forces push the entity down and forward, hitting every entity
/// of another faction its box touches, once per dive.
/// </summary>
public class DiveBomb : JumpAttack
{
}
