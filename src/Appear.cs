using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes a hidden entity (the Ghost) visible and touchable again: on the animation event its body
/// renderers are shown and its body collider is enabled.
/// </summary>
public class Appear : Skill
{
    [SerializeField] private List<SpriteRenderer> _bodyRenderers = new List<SpriteRenderer>();
    [SerializeField] private BoxCollider2D _bodyCollider;

    private void Show()
    {
        foreach (SpriteRenderer bodyRenderer in _bodyRenderers)
        {
            bodyRenderer.enabled = true;
        }

        _bodyCollider.enabled = true;
    }

    public override void DoExecuteSkill()
    {
        base.DoExecuteSkill();
        Show();
    }
}
