using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks a mission's dialog file from Resources by the mission's progress counter, and advances
/// that counter.
/// </summary>
public class StoryManager : MonoBehaviour
{
	// Singleton
	private static StoryManager instance;

	public static StoryManager Instance
	{
		get
		{
			if (instance == null)
			{
				var storyManager = new GameObject();
				instance = storyManager.AddComponent<StoryManager>();
				storyManager.name = "StoryManager";
				
				var singletons = GameObject.FindGameObjectWithTag("Singletons");
				if (singletons == null)
				{
					singletons = new GameObject { name = "ProvingPathSingletons", tag = "Singletons" };
					ResetManager.Instance.AddToDontDestroy(singletons);
					DontDestroyOnLoad(singletons);
				}

				storyManager.transform.parent = singletons.transform;
			}

			return instance;
		}
	}

	private void Awake()
	{
		instance = instance == null ? this : instance;
	}

	// search folder structure depending on json/mission name

	// Start from the beginning
	//Input: MissionType Enum and Mission ID
	public DialogContainer StartMission(string missionId, MissionType missionType)
	{
		// Registering first makes a new mission start at counter 0.
		Serializer.Instance.RegisterMission(missionId);
		
		var missionCounter = Serializer.Instance.GetMissionCounter(missionId);
		if (missionCounter == -1)
		{
			return null;
		}
		// The file name is "<missionId>_<counter>", for example "Monster_One_0".
		var missionProgress = missionId + "_" + missionCounter; // e.g. "Monster_One_0"

		// Dialog files live under Resources/Missions/<MissionType name>/<missionId>/, and
		// Resources.Load takes the path without its extension.
		var dialogJsonPath = "Missions/" + Enum.GetName(typeof(MissionType), missionType) + "/" + missionId + "/";
		var jsonFile = Resources.Load<TextAsset>(  dialogJsonPath + missionProgress);
		if (jsonFile == null)
		{
            Debug.Log("Could not find jsonfile!");
			return null;
		}
		
		//deserialize dialog.

		//Input: TextAsset from the Loaded json File
		//Output: Extracted of serilized dialog information
		var dialog = Serializer.Instance.DeserializeDialog(jsonFile);
		// The counter steps by 10 (_0, _10, _20 ...). It advances only when the prerequisite is
		// met and the next file exists, so the last dialog repeats. Example: at counter 10, with
		// the prerequisite met and _20 present, the counter becomes 20, but the _10 dialog is
		// returned.
		if (Serializer.Instance.HasMetDialogPrerequisite(dialog.Prerequesite))
		{
			//if is not last progress of mission, increase progress by 10
			if (!IsLastMissionProgress(dialogJsonPath, missionId + "_" + (missionCounter + 10)))
				Serializer.Instance.UpdateMissionCounter(missionId, 10);
		}
		
		return dialog;//just return dialog, cause we dont want to load an other dialog when done
	}
	//Called when pressed button "K" while collision with the dialog triggerobject
	public List<DialogContainer> GetFullDialog(string missionId, MissionType missionType)
	{
		var fullDialog = new List<DialogContainer>();
		// Registers the mission but never advances its counter. Every dialog in the folder is
		// returned, whatever its prerequisite.
		Serializer.Instance.RegisterMission(missionId);
		
		var resources = Resources.LoadAll<TextAsset>("Missions/" + Enum.GetName(typeof(MissionType), missionType) + "/" + missionId + "/");
		
		if (resources == null)
		{
			Debug.Log("Could not find jsonfile!");
			return null;
		}
		
		foreach (var jsonFile in resources)
		{
			var dialog = Serializer.Instance.DeserializeDialog(jsonFile);
			fullDialog.Add(dialog);
		}
		return fullDialog;
	}
	
	/// <summary>
	/// True when the named file is missing. The caller passes the name of the next step.
	/// </summary>
	private bool IsLastMissionProgress(string missionIdDir, string jsonFile)
	{
		var resource = Resources.Load<TextAsset>(missionIdDir + jsonFile);
		return resource == null;
	}
}
