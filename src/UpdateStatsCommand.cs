/*
 * The stat is either the current Health or Flux, added through ReceiveHp or ReceiveFlux, or its
 * maximum, changed by adding _amount to Stats.
 */
using UnityEngine;

/// <summary>
/// Applies a stat change once, then reports itself finished.
/// </summary>
public class UpdateStatsCommand : ICommand
{
    public UpdateStatsCommand(StatsType statsType, int amount, bool isCurrentStatsValue, GameObject entity)
    {
        _statsType = statsType;
        _amount = amount;
        _isCurrentStatsValue = isCurrentStatsValue;
        _entityController = entity.GetComponent<EntityController>();
    }

    private StatsType _statsType;
    private int _amount;
    private bool _isCurrentStatsValue;
    private EntityController _entityController;
    private bool _finished = false;

    public bool FinsihedCommand()
    {
        return _finished;
    }

    public void UpdateCommand()
    {
        // Check for current stats change
        if (_isCurrentStatsValue)
        {
            // For example, Health with amount 2 heals 2 here, while the max branch raises
            // MaxHealth by 2 instead.
            HandleCurrentStats();
        }
        else
        {
            HandleMaxStats();
        }
        // This is set even when _statsType matches neither switch case, so the command never stays
        // pending.
        _finished = true;
    }

    private void HandleCurrentStats()
    {
        switch (_statsType)
        {
            case StatsType.Health:
                _entityController.ReceiveHp(_amount);
                break;

            case StatsType.Flux:
                _entityController.ReceiveFlux(_amount);
                break;
        }
    }

    private void HandleMaxStats()
    {
        switch (_statsType)
        {
            case StatsType.Health:
                // A negative _amount lowers the maximum. The current value is not clamped to the
                // new maximum here.
                _entityController.Stats.MaxHealth += _amount;
                break;

            case StatsType.Flux:
                _entityController.Stats.MaxFlux += _amount;
                break;
        }
    }
}
