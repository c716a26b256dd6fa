/*
 * Serializable mission id and type for a dialog step, tagged CommandType.Dialog.
 */
using System;
using UnityEngine;




[System.Serializable]
public class DialogCommandConatiner : CommandContainer
{
	public string MissionId;
	public MissionType MissionType;

	public DialogCommandConatiner() : base()
	{
		this._commandType = CommandType.Dialog;
	}
}
