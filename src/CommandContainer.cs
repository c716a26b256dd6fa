/*
 * Base for serializable command entries: an order value plus a type that each subclass sets.
 */
using System;
using UnityEngine;




[System.Serializable]
public class CommandContainer
{
    public int CommandOrder;

	protected CommandType _commandType;

	public CommandType CommandType => _commandType;
}
