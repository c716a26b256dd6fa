using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps one GameProgress and one Settings in memory. The Changed, Load and Get methods only touch
/// that memory. Nothing reaches disk until Serialize or SerializeSettings is called.
/// </summary>
public class Serializer : MonoBehaviour
{
	//json serializer deserializer https://www.newtonsoft.com/json

    private readonly string _saveFileName = "saveGame.json";
    private readonly string _saveSettingsName = "settings.json";
    private readonly string _saveFileDirectory = "Savegames";
    private readonly string _saveSettingsDirectory = "Settings";
	
    private GameProgress _gameProgress;
    private Settings _settings;

	private string _jsonDir;
	private string _saveFileDirectoryPath;
	private string _saveSettingsDirectoryPath;
	
	// Singleton
	private static Serializer instance;
	
	public static Serializer Instance
	{
		get
		{
			// Created on first access. AddComponent runs Awake at once, so the save folders exist
			// before this getter returns.
			if (instance == null)
			{
				var serializerGO = new GameObject();
				instance = serializerGO.AddComponent<Serializer>();
				serializerGO.name = "Serializer";

				// The "Singletons" tag must exist in the project's tag list, or
				// FindGameObjectWithTag throws.
				var singletons = GameObject.FindGameObjectWithTag("Singletons");
				if (singletons == null)
				{
					singletons = new GameObject {name = "ProvingPathSingletons", tag = "Singletons"};
					ResetManager.Instance.AddToDontDestroy(singletons);
					DontDestroyOnLoad(singletons);
				}

				// DontDestroyOnLoad only keeps root objects, so the singleton is parented under
				// this kept root and survives scene loads with it.
				serializerGO.transform.parent = singletons.transform;
			}

			return instance;
		}
	}
    private void Awake()
	{
		// Start with empty progress and default settings so every accessor works before any file
		// is read.
		if (_gameProgress == null) _gameProgress = new GameProgress();
		if (_settings == null) _settings = new Settings();

		// The first Serializer to wake stays the instance. A later one keeps running, but the
		// getter never returns it.
		instance = instance == null ? this : instance;

		//https://docs.unity3d.com/2021.2/Documentation/ScriptReference/Application-persistentDataPath.html
		_jsonDir = Application.persistentDataPath; // AppData/Roaming/ProvingPsatch/Savegames, Settings

		_saveFileDirectoryPath = Path.Combine(_jsonDir, _saveFileDirectory);
		_saveSettingsDirectoryPath = Path.Combine(_jsonDir, _saveSettingsDirectory);

		// Created up front so the WriteAllText calls later don't fail on a missing folder.
		if (!Directory.Exists(_saveFileDirectoryPath))
			Directory.CreateDirectory(_saveFileDirectoryPath);
		if (!Directory.Exists(_saveSettingsDirectoryPath))
			Directory.CreateDirectory(_saveSettingsDirectoryPath);

	}
	
	public void StartNewGame()
	{
		_gameProgress = new GameProgress();
	}

	private void DeleteAllSaveFiles()
	{
		if (Directory.Exists(_jsonDir))
		{
            // Deletes only the .json files in the save folder. The settings file lives in its own
            // folder and is kept.
            var files = Directory.GetFiles(_saveFileDirectoryPath, "*.json");
			
			foreach (var file in files)
				File.Delete(file);
		}
	}

    /// <summary>
    /// fileName is relative to the Savegames folder. False means the file was missing and the
    /// current progress is untouched.
    /// </summary>
    public bool LoadGame(string fileName)//just open the right file, the loader script is doing the following steps
	{
		return Deserialize(fileName);
	}

    //Serialize just player data (GameProgress)
	public void Serialize()
	{
		// Always writes saveGame.json, whichever file was loaded, and overwrites it.
		var settings = new JsonSerializerSettings { Formatting = Formatting.Indented };

		var json = JsonConvert.SerializeObject(_gameProgress, settings);
		File.WriteAllText(Path.Combine(_saveFileDirectoryPath, _saveFileName), json);
	}

    //Deserialize the whole info from the given json File
	public bool Deserialize(string fileName)
	{
        var filePath = Path.Combine(_saveFileDirectoryPath, fileName);
        // A missing file leaves the current progress in place. An existing file replaces it
        // wholesale, so entries registered since the last load are dropped.
        if (!File.Exists(filePath))
			return false;

		var json = File.ReadAllText(filePath);
		_gameProgress = null;
		_gameProgress = JsonConvert.DeserializeObject<GameProgress>(json);
        return true;
	}
	
	/// <summary>
	/// Deserializing the dialog for enemies, npcs and missions
	/// </summary>
	/// <param name="jsonFile"></param>
	/// <returns>Information for dialog</returns>
	public DialogContainer DeserializeDialog(TextAsset jsonFile)
	{
		// jsonFile must not be null.
		return JsonConvert.DeserializeObject<DialogContainer>(jsonFile.text);
	}

	#region EnvironmentObject

	/// <summary>
	/// Called from ObjectsWithCircleCollider, Called when environment changed state
	/// </summary>
	/// <param name="environmentObjectId"></param>
	/// <param name="state"></param>
	public void EnvironmentObjectChanged(string environmentObjectId, bool state)
	{
        // Each tracked object has three states: absent (never seen), false or true. The indexer
        // adds or overwrites, so this works for an id that was never registered. Levers, chests,
        // collectibles, triggers and NPCs below follow the same pattern, except where noted.
        _gameProgress.EnvironmentObjects[environmentObjectId] = state;
	}

	/// <summary>
	/// Called from ObjectWithCircleCollider, load environment from the loaded savefile (after click new game or continue)
	/// </summary>
	/// <param name="environmentObjectId"></param>
	public void LoadEnvironmentObjectIfNotExists(string environmentObjectId)
	{
		// Registers as false only when absent, so a state restored from a save is not overwritten.
		// Call this after the save is loaded.
		if (!_gameProgress.EnvironmentObjects.ContainsKey(environmentObjectId))
			_gameProgress.EnvironmentObjects[environmentObjectId] = false;
	}

	/// <summary>
	/// Called from ObjectsWithCircleCollider, Checks if the player has already opened a specific environment object
	/// </summary>
	/// <param name="environmentObjectId"></param>
	/// <returns>Is on and opened before</returns>
	public bool EnvironmentObjectExistsAlready(string environmentObjectId)
	{
		// Tells an object's first appearance apart from one already known, whatever its state.
		return _gameProgress.EnvironmentObjects.ContainsKey(environmentObjectId);
	}

	/// <summary>
	/// Called from ObjectsWithCircleCollider, Gets info from an environment object (not interacted if the environment object is not in the dictionary)
	/// </summary>
	/// <param name="environmentObjectId"></param>
	/// <returns>State of environment object</returns>
	public bool GetEnvironmentObjectState(string environmentObjectId)
	{
		// An unknown id reads as false instead of throwing.
		if (!_gameProgress.EnvironmentObjects.ContainsKey(environmentObjectId))
			return false;

		return _gameProgress.EnvironmentObjects[environmentObjectId];
	}
	#endregion
	
	#region Levers

	/// <summary>
	/// Called from Lever, Called when lever changed state
	/// </summary>
	/// <param name="leverId"></param>
	/// <param name="state"></param>
	public void LeverChanged(string leverId, bool state)
	{
        _gameProgress.Levers[leverId] = state;
	}

	/// <summary>
	/// Called from Lever, load lever from the loaded savefile (after click new game or continue)
	/// </summary>
	/// <param name="leverId"></param>
	public void LoadLeverIfNotExists(string leverId)
	{
		if (!_gameProgress.Levers.ContainsKey(leverId))
			_gameProgress.Levers[leverId] = false;
	}

	/// <summary>
	/// Called from Lever, Checks if the player has already opened a specific lever
	/// </summary>
	/// <param name="leverId"></param>
	/// <returns>Is on and opened before</returns>
	public bool LeverExistsAlready(string leverId)
	{
        return _gameProgress.Levers.ContainsKey(leverId);
	}

	/// <summary>
	/// Called from Lever, Gets info from an lever (not interacted if the lever is not in the dictionary)
	/// </summary>
	/// <param name="leverId"></param>
	/// <returns>State of lever</returns>
	public bool GetLeverState(string leverId)
	{
		if (!_gameProgress.Levers.ContainsKey(leverId))
			return false;

        return _gameProgress.Levers[leverId];
	}
	#endregion

	#region TreasureChests

	/// <summary>
	/// Called from TreasureChest, Called when treasureChest changed state
	/// </summary>
	/// <param name="chestId"></param>
	/// <param name="state"></param>
	public void TreasureChestChanged(string chestId, bool state)
	{
        _gameProgress.TresureChests[chestId] = state;
	}

	/// <summary>
	/// Called from TreasureChest, load treasureChest from the loaded savefile (after click new game or continue)
	/// </summary>
	/// <param name="chestId"></param>
	public void LoadChestIfNotExists(string chestId)
	{
		if (!_gameProgress.TresureChests.ContainsKey(chestId))
			_gameProgress.TresureChests[chestId] = false;
	}

	/// <summary>
	/// Called from TreasureChest, Checks if the player has already opened a specific treasureChest
	/// </summary>
	/// <param name="chestId"></param>
	/// <returns>Is on and opened before</returns>
	public bool TresureChestExistsAlready(string chestId)
	{
        return _gameProgress.TresureChests.ContainsKey(chestId);
	}

	/// <summary>
	/// Called from TreasureChest, Gets info from an treasureChest (not interacted if the treasureChest is not in the dictionary)
	/// </summary>
	/// <param name="chestId"></param>
	/// <returns>State of treasureChest</returns>
	public bool GetTresureChestState(string chestId)
	{
		if (!_gameProgress.TresureChests.ContainsKey(chestId))
			return false;

        return _gameProgress.TresureChests[chestId];
	}
	#endregion

	#region BossEnemies

	/// <summary>
	/// Called from EnemyManager, load bosses to dictionary if it does not already exists, to check later if player is already to last (use in mission for opening area or level transition)
	/// </summary>
	/// <param name="enemyId"></param>
	public void LoadBossIfNotExists(string enemyId)
	{
        if (!_gameProgress.BossEnemies.ContainsKey(enemyId))
            _gameProgress.BossEnemies[enemyId] = false;
	}

	/// <summary>
	/// Called from Missions, check if boss is dead, to open blocked areas or to transit to next level
	/// </summary>
	/// <param name="enemyId"></param>
	/// <returns>is boss dead (true)</returns>
	public bool GetBossState(string enemyId)
	{
        // Reads through the indexer, so an id not registered with LoadBossIfNotExists throws
        // KeyNotFoundException.
        return _gameProgress.BossEnemies[enemyId];
	}

	/// <summary>
	/// Called from Missions, To check if its the first time the boss is on the scene
	/// </summary>
	/// <param name="enemyId"></param>
	/// <returns></returns>
	public bool BossExistsAlready(string enemyId)
	{
        return _gameProgress.BossEnemies.ContainsKey(enemyId);
	}

	/// <summary>
	/// Called from EnemyController
	/// </summary>
	/// <param name="enemyId"></param>
	/// <param name="state"></param>
	public void BossChanged(string enemyId, bool state)
	{
        _gameProgress.BossEnemies[enemyId] = state;
	}
	#endregion
	
	#region Collectibles

	/// <summary>
	/// Called from Collectibles, Called when a collectible changed state
	/// </summary>
	/// <param name="collectibleId"></param>
	/// <param name="state"></param>
	public void CollectibleChanged(string collectibleId, bool state)
	{
        _gameProgress.Collectibles[collectibleId] = state;
	}

	/// <summary>
	/// Called from Collectible, load collectible from the loaded savefile (after click new game or continue)
	/// </summary>
	/// <param name="collectibleId"></param>
	public void LoadCollectibleIfNotExists(string collectibleId)
	{
		if (!_gameProgress.Collectibles.ContainsKey(collectibleId))
			_gameProgress.Collectibles[collectibleId] = false;
	}

	/// <summary>
	/// Called from Collectibles, Checks if the player has already opened a specific collectible
	/// </summary>
	/// <param name="collectibleId"></param>
	/// <returns>Is on and opened before</returns>
	public bool CollectibleExistsAlready(string collectibleId)
	{
		return _gameProgress.Collectibles.ContainsKey(collectibleId);
	}

	/// <summary>
	/// Called from Collectibles, Gets info from an collectible (not interacted if the collectible is not in the dictionary)
	/// </summary>
	/// <param name="collectibleId"></param>
	/// <returns>State of collectible</returns>
	public bool GetCollectibleState(string collectibleId)
	{
		if (!_gameProgress.Collectibles.ContainsKey(collectibleId))
			return false;

		return _gameProgress.Collectibles[collectibleId];
	}
	#endregion

	#region Mission Triggers

	/// <summary>
	/// Called from Missiontrigger, create a mission trigger
	/// </summary>
	/// <param name="triggerId"></param> 
	public void LoadTriggerIfNotExists(string triggerId)
	{
        if (!_gameProgress.Triggers.ContainsKey(triggerId))
            _gameProgress.Triggers[triggerId] = false;
	}

	public void TriggerChanged(string triggerId, bool state)
	{
		_gameProgress.Triggers[triggerId] = state;
	}

	
	/// <summary>
	/// Called from Missiontrigger and MissionManager, used to check if triger created and to figure out previous mission
	/// </summary>
	/// <param name="triggerId"></param>
	/// <returns>true if mission trigger exists </returns>
	public bool TriggerExistsAlready(string triggerId)
	{
		return _gameProgress.Triggers.ContainsKey(triggerId);
	}

	/// <summary>
	/// Called from Missiontrigger, used to check when mission trigger was used/disabled
	/// </summary>
	/// <param name="triggerId"></param>
	/// <returns>mission trigger use state </returns>
	public bool GetTriggerState(string triggerId)
	{
		if (!_gameProgress.Triggers.ContainsKey(triggerId))
			return false;

		return _gameProgress.Triggers[triggerId];
	}

	#endregion
	#region PlayerHandling

	public void UpdatePlayerRoomId(string roomId)
	{
		_gameProgress.RoomId = roomId;
	}

	public void LoadPlayerStats(EntityStats entityStats)
	{
		entityStats.Health = _gameProgress.PlayerHealth;
		entityStats.MaxHealth = _gameProgress.PlayerMaxHealth;
		entityStats.Flux = _gameProgress.PlayerFlux;
		entityStats.MaxFlux = _gameProgress.PlayerMaxFlux;
		entityStats.Damage = _gameProgress.PlayerDamage;
		entityStats.DiscoveredMapTiles = _gameProgress.DiscoveredMapTiles;
		entityStats.SkillNames = _gameProgress.SkillNames;
		entityStats.AllowedStateTypes = _gameProgress.States;
		entityStats.HeartPieces = _gameProgress.HeartPieces;
	}

	/// <summary>
	/// Only updates memory. Serialize must run afterwards for the stats to reach the save file.
	/// </summary>
	public void SavePlayerStats(EntityStats entityStats)
    {
        _gameProgress.PlayerHealth = entityStats.Health;
        _gameProgress.PlayerMaxHealth = entityStats.MaxHealth;
        _gameProgress.PlayerFlux = entityStats.Flux;
		_gameProgress.PlayerMaxFlux = entityStats.MaxFlux;
		_gameProgress.PlayerDamage = entityStats.Damage;
		_gameProgress.SkillNames = entityStats.SkillNames;
		_gameProgress.DiscoveredMapTiles = entityStats.DiscoveredMapTiles;
		_gameProgress.States = entityStats.AllowedStateTypes;
		_gameProgress.HeartPieces = entityStats.HeartPieces;
    }

	public string GetRoomId()
	{
		return _gameProgress.RoomId;
	}
	
	/// <summary>
	/// The signature fits SceneManager.sceneLoaded. The handler unsubscribes itself at the end, so
	/// it runs once per subscription. If it throws before that, it stays subscribed and runs again
	/// on the next scene load.
	/// </summary>
	public void LoadPlayer(Scene scene, LoadSceneMode mode)
	{
		var player = GameObject.FindGameObjectWithTag("Player");
		if (player == null)
		{
			throw new Exception("No Player in Scene!");
		}

		Instance.LoadPlayerStats(player.GetComponent<EntityStats>());
		player.GetComponent<EntityController>().LoadStates();
		player.GetComponent<EntityController>().LoadSkills();

		// Map tiles come from the stats just copied into the player. Chests and collectibles come
		// straight from the current progress.
		MapManager.Instance.LoadDiscoveredMapTiles(player.GetComponent<EntityController>().GetDiscoveredMapTiles(), _gameProgress.TresureChests, _gameProgress.Collectibles);
        SceneManager.sceneLoaded -= LoadPlayer;
	}

	#endregion
	
	#region Missions

	/// <summary>
	/// Called from MissionManager, Registers a mission to the gameprogress
	/// </summary>
	/// <param name="missionId"></param>
	public void RegisterMission(string missionId)
	{
		// Starts at 0 only when absent, so a counter restored from a save is kept.
		if(!_gameProgress.Missions.ContainsKey(missionId))
			_gameProgress.Missions[missionId] = 0;//set mission counter to 0, change dialog json id to fit this missionid
	}

	/// <summary>
	/// Called from MissionManager, Update the mission counter
	/// </summary>
	/// <param name="missionId"></param>
	/// <param name="counter"></param>
	public void UpdateMissionCounter(string missionId, int counter = 1)
	{
		// An unregistered mission is ignored, not created.
		if (_gameProgress.Missions.ContainsKey(missionId))
			_gameProgress.Missions[missionId] += counter;
	}
	
	/// <summary>
	/// Called from MissionManager, Resets mission counter to zero or given value
	/// </summary>
	/// <param name="missionId"></param>
	/// <param name="resetValue"></param>
	public void ResetMissionCounter(string missionId, int resetValue = 0)
	{
		if (_gameProgress.Missions.ContainsKey(missionId))
			_gameProgress.Missions[missionId] = resetValue;
	}

	/// <summary>
	/// Called from MissionManager, get the current mission counter
	/// </summary>
	/// <param name="missionId"></param>
	/// <returns></returns>
	public int GetMissionCounter(string missionId)
	{
		// -1 marks an unregistered mission, since real counters start at 0.
		if (!_gameProgress.Missions.ContainsKey(missionId))
			return -1;

		return _gameProgress.Missions[missionId];
	}
	#endregion

	#region Dialog
	/// <summary>
	/// Called from MissionManager, zeck if prerequisite is set in dioalog json and then check if prerequisite is met, depending on the previously done mission
	/// </summary>
	/// <param name="prerequisiteId"></param>
	/// <returns></returns>
	public bool HasMetDialogPrerequisite(string prerequisiteId)
	{
		// The id must read "<missionId>_<number>" with exactly one underscore, so the mission id
		// part cannot contain one. Null is swapped for an empty string so Split cannot throw, and
		// null or empty means there is no prerequisite.
		var subStrings = (prerequisiteId ?? string.Empty).Split('_');
		if (string.IsNullOrEmpty(prerequisiteId))
			return true;
		
		// splits at _ and then we have our prequisiteId split in two parts
		if (!prerequisiteId.Contains("_") || subStrings.Length > 2)
			throw new ArgumentException("Wrong prerequisite Argument!");
		
		// Only the digits of the second part count: "Intro_step20" gives 20. A digit run past the
		// int range makes int.Parse throw OverflowException.
		var number = new string(subStrings[1].Where(c => char.IsDigit(c)).ToArray());
		if (string.IsNullOrEmpty(number))
			throw new ArgumentException("Wrong prerequisite Argument!");

		// A mission that was never registered has not been reached, so the prerequisite is unmet.
		if (!_gameProgress.Missions.ContainsKey(subStrings[0])) return false;

		// The comparison is strictly greater: "Intro_20" is met once the counter is 30, not while
		// it is 20.
		return _gameProgress.Missions[subStrings[0]] > int.Parse(number);
	}

	#endregion

	#region Npcs
	/// <summary>
	/// Called from MissionManager, Create Entry in Dictionary of NPC if new
	/// </summary>
	/// <param name="npcId"></param>
	public void LoadNpcIfNotExists(string npcId)
	{
		if (!_gameProgress.Npcs.ContainsKey(npcId))
			_gameProgress.Npcs[npcId] = false;
	}

	/// <summary>
	/// Called from MissionManager, Returns npc interraction state
	/// </summary>
	/// <param name="npcId"></param>
	/// <returns></returns>
	public bool GetNpcState(string npcId)
	{
		if (!_gameProgress.Npcs.ContainsKey(npcId))
			return false;

		return _gameProgress.Npcs[npcId];
	}

	/// <summary>
	/// Called from MissionManager, Sets state to true if npc was interraced
	/// </summary>
	/// <param name="npcId"></param>
	/// <param name="state"></param>
	public void NpcChanged(string npcId, bool state)
	{
		_gameProgress.Npcs[npcId] = state;
	}

	/// <summary>
	/// Called from MissionManager, Checks if Npc Id already exists in GameProgress
	/// </summary>
	/// <param name="npcId"></param>
	/// <returns></returns>
	public bool NpcExistsAlready(string npcId)
	{
		return _gameProgress.Npcs.ContainsKey(npcId);
	}
	#endregion

	#region  Settings
	/// <summary>
	/// Saving Current Settings into serializing settings json
	/// </summary>
	/// <param name="optionSettings"></param>
	public void SaveSettings(OptionSettings optionSettings)
	{
		// Only updates memory. SerializeSettings writes the file.
		_settings.IsFullScreen = optionSettings.IsFullScreen;
		_settings.IsVsyncOn = optionSettings.IsVsyncOn;
		_settings.CurrentResoulution = optionSettings.CurrentResolution;
		_settings.MasterVolume = optionSettings.MasterVolume;
		_settings.MusicVolume = optionSettings.MusicVolume;
		_settings.SfxVolume = optionSettings.SfxVolume;
	}

	/// <summary>
	/// Loading settings form settings json
	/// </summary>
	/// <returns></returns>
	public OptionSettings LoadSettings()
	{
		var optionSettings = new OptionSettings();
        optionSettings.IsFullScreen = _settings.IsFullScreen;
        optionSettings.IsVsyncOn = _settings.IsVsyncOn;
        optionSettings.CurrentResolution = _settings.CurrentResoulution;
        optionSettings.MasterVolume = _settings.MasterVolume;
        optionSettings.MusicVolume = _settings.MusicVolume;
        optionSettings.SfxVolume = _settings.SfxVolume;
        return optionSettings;
	}

	/// <summary>
	/// Serializing settings into json
	/// </summary>
	public void SerializeSettings()
	{
		var settings = new JsonSerializerSettings { Formatting = Formatting.Indented };

		var json = JsonConvert.SerializeObject(_settings, settings);
		File.WriteAllText(Path.Combine(_saveSettingsDirectoryPath, _saveSettingsName), json);
	}

	/// <summary>
	/// Deserializing settings json files. Created at the menu and option settings
	/// </summary>
	/// <returns></returns> If it fails it returns false
	public bool DeserializeSettings()
	{
		var filePath = Path.Combine(_saveSettingsDirectoryPath, _saveSettingsName);
		// A missing file keeps the current settings, which are the defaults until a file has been
		// read.
		if (!File.Exists(filePath))
			return false;

		var json = File.ReadAllText(filePath);
		_settings = null;
		_settings = JsonConvert.DeserializeObject<Settings>(json);
		return true;
	}
	#endregion
}
