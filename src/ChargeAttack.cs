/// <summary>
/// A charge: a JumpAttack without forces of its own (its owner runs meanwhile, as the Minotaurus
/// does); while the attack lasts, every entity of another faction that the box touches is hit,
/// once per charge.
/// </summary>
public class ChargeAttack : JumpAttack
{
}
