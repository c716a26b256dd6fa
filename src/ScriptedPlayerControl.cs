using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the cutscene commands registered for this entity one at a time, in the order they came in:
/// the current command is updated every frame until it has finished.
/// </summary>
public class ScriptedPlayerControl : MonoBehaviour
{
    private readonly Queue<ICommand> _commands = new Queue<ICommand>();

    public void RegisterCommand(ICommand command)
    {
        _commands.Enqueue(command);
    }

    private void Update()
    {
        if (_commands.Count == 0)
        {
            return;
        }

        ICommand current = _commands.Peek();
        current.UpdateCommand();
        if (current.FinsihedCommand())
        {
            _commands.Dequeue();
        }
    }
}
