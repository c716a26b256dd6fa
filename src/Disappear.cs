using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hides an entity (the Ghost): on the animation event its body renderers are hidden and its body
/// collider is disabled, so it can neither be seen nor touched until it appears again.
/// </summary>
public class Disappear : Skill
{
    [SerializeField] private List<SpriteRenderer> _bodyRenderers = new List<SpriteRenderer>();
    [SerializeField] private BoxCollider2D _bodyCollider;

    private void Hide()
    {
        foreach (SpriteRenderer bodyRenderer in _bodyRenderers)
        {
            bodyRenderer.enabled = false;
        }

        _bodyCollider.enabled = false;
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Hide();
    }
}
