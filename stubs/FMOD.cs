// Stand-in for FMOD for Unity (FMODUnity: RuntimeManager, [EventRef]; FMOD.Studio: EventInstance,
// Bus, STOP_MODE): no audio device, it only records what plays and at what volume.
//
// Host-side API (FMODUnity.RuntimeManager):
//   RuntimeManager.Played      every sound started, in order: (Path, Kind); Kind is
//                              "OneShot" (PlayOneShotAttached) or "Start" (EventInstance.start).
//   RuntimeManager.Instances   every valid instance CreateInstance made; each has Path, IsPlaying, IsValid.
//   RuntimeManager.BusVolumes  bus path → last volume set on it (a bus never set is absent).
//   RuntimeManager.Reset()     forgets all three.
// An empty or null event path is a no-op: nothing is recorded and CreateInstance gives an invalid
// instance whose calls do nothing. A released instance is invalid too (it keeps its IsPlaying).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute
    {
    }

    /// <summary>
    /// One recorded start of a sound.
    /// </summary>
    public sealed record PlayedSound(string Path, string Kind);

    public static class RuntimeManager
    {
        public static List<PlayedSound> Played { get; } = new List<PlayedSound>();

        public static List<FMOD.Studio.EventInstance> Instances { get; } = new List<FMOD.Studio.EventInstance>();

        public static Dictionary<string, float> BusVolumes { get; } = new Dictionary<string, float>();

        public static void Reset()
        {
            Played.Clear();
            Instances.Clear();
            BusVolumes.Clear();
        }

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return default;
            }
            var instance = new FMOD.Studio.EventInstance(path);
            Instances.Add(instance);
            return instance;
        }

        public static void PlayOneShotAttached(string path, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            Played.Add(new PlayedSound(path, "OneShot"));
        }

        public static FMOD.Studio.Bus GetBus(string path)
        {
            return new FMOD.Studio.Bus(path);
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT
    }

    /// <summary>
    /// A handle: copies share one state. The default value is an invalid handle.
    /// </summary>
    public struct EventInstance
    {
        private readonly State _state;

        internal EventInstance(string path)
        {
            _state = new State { Path = path };
        }

        public string Path => _state?.Path;

        public bool IsPlaying => _state != null && _state.Playing;

        public bool IsValid => _state != null && !_state.Released;

        public void start()
        {
            if (!IsValid)
            {
                return;
            }
            _state.Playing = true;
            FMODUnity.RuntimeManager.Played.Add(new FMODUnity.PlayedSound(_state.Path, "Start"));
        }

        public void stop(STOP_MODE mode)
        {
            if (!IsValid)
            {
                return;
            }
            _state.Playing = false;
        }

        public void release()
        {
            if (!IsValid)
            {
                return;
            }
            _state.Released = true;
        }

        private sealed class State
        {
            public string Path;
            public bool Playing;
            public bool Released;
        }
    }

    public struct Bus
    {
        private readonly string _path;

        internal Bus(string path)
        {
            _path = path;
        }

        public void setVolume(float volume)
        {
            if (_path == null)
            {
                return;
            }
            FMODUnity.RuntimeManager.BusVolumes[_path] = volume;
        }
    }
}
