/*
 * Plays the FMOD event at a given list index on this object and skips empty entries. The index
 * must be inside the list.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class SoundEventHelper : MonoBehaviour
{
    [SerializeField][EventRef] private List<string> _sounds = new List<string>();
    
    public void PlaySound(int index)
    {
        if(!string.IsNullOrEmpty(_sounds[index]))
            RuntimeManager.PlayOneShotAttached(_sounds[index], gameObject);
        
    }

}
