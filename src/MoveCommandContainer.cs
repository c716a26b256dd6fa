/*
 * Serializable distance and move value for a movement step, tagged CommandType.Move.
 */
using System;
using UnityEngine;

[Serializable]
internal class MoveCommandContainer : CommandContainer
{
    public float Distance;
    public float MoveValue;

    public MoveCommandContainer() : base()
    {
        _commandType = CommandType.Move;
    }
}
