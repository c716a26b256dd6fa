/*
 * One line of dialog: the speaking actor, its text and a mood that defaults to None. The fields
 * are serialized so the inspector can edit them.
 */
using System;
using UnityEngine;

[Serializable]
public class DialogSentence
{
    [SerializeField] private Mood _mood = Mood.None;
    [SerializeField] private string _actor;
    [SerializeField] private string _text;

    public Mood Mood { get => _mood; set => _mood = value; }
    public string Actor { get => _actor; set => _actor = value; }
    public string Text { get => _text; set => _text = value; }
}
