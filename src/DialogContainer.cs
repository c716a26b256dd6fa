/*
 * Plain data for one dialog: a name, a prerequisite string and its sentences in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogContainer
{
    public string Name { get; set; }
    public string Prerequesite { get; set; }
    public List<DialogSentence> Sentences { get; set; }
}
