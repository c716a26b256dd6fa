/*
 * Serializable settings for the one-axis camera point command, tagged CommandType.CameraPoint.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CameraPointCommandConatiner : CommandContainer
{
    public float MoveValue;
    public float Speed;
    public float Duration;
    public CamPointDirection Direction = CamPointDirection.Vertical;

    public CameraPointCommandConatiner() : base()
    {
        this._commandType = CommandType.CameraPoint;
    }
}
