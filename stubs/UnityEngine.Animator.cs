// Stand-in for UnityEngine's Animator and AnimatorStateInfo: one layer of named states whose normalized time
// grows with the frame time; no clips, no transitions, no blending. Plain C#, no real engine.
//
// Host-side API (not the engine's; for example/, tests and prefab files):
// - animator.SetStateLength(state, seconds)   the clip length of a state (1 s when not given).
// - animator.SetStateLoop(state, loop = true) a looping state sends its events again on every pass; states do
//                                             not loop unless told (normalizedTime keeps growing past 1 either way).
// - animator.AddEvent(state, seconds, method, argument = null)
//                                             an animation event: `seconds` is the time from the state's start in
//                                             SECONDS, like the engine's AnimationEvent.time (normalized = seconds /
//                                             length). When the state's normalizedTime passes it, the Animator's
//                                             GameObject gets SendMessage(method, argument, DontRequireReceiver);
//                                             argument is a string, int, float, enum value or any object, or null.
// - animator.SetDefaultState(state)           the state entered when the Animator is first enabled (the
//                                             controller's entry state); none by default.
// - animator.CurrentStateName                 the current state's name (null before any).
// The same settings can come from a prefab file as fields of the Animator component:
//   { "type": "Animator", "fields": { "_defaultState": "Idle", "_states": [ { "name": "Attack", "length": 0.5,
//     "loop": false, "events": [ { "time": 0.2, "method": "ExecuteSkill", "argument": null } ] } ] } }
// State settings are shared by the clones of an instantiated Animator, like the engine's controller asset.
//
// Animator.UpdateAll(dt) is called by the host loop once a frame after Update: every enabled Animator on an
// active object advances its current state by dt * speed / length and sends the events it passed, in time order.
// Play restarts the named state (at normalizedTime) and re-arms its events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private List<StandIn.AnimatorState> _states = new List<StandIn.AnimatorState>();
        [SerializeField] private string _defaultState;

        private string _state;
        private float _normalizedTime;
        private bool _eventsFromStart;
        private int _playCount;

        public float speed { get; set; } = 1f;

        public string CurrentStateName => _state;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            _state = stateName;
            _normalizedTime = normalizedTime;
            _eventsFromStart = true;
            _playCount++;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(_state, _normalizedTime);
        }

        /// <summary>No transitions here, so a trigger changes no state.</summary>
        public void SetTrigger(string name)
        {
        }

        public Animator SetStateLength(string state, float seconds)
        {
            if (seconds <= 0f) throw new ArgumentOutOfRangeException(nameof(seconds), "A state's length must be above 0: " + state);
            Settings(state).length = seconds;
            return this;
        }

        public Animator SetStateLoop(string state, bool loop = true)
        {
            Settings(state).loop = loop;
            return this;
        }

        public Animator AddEvent(string state, float seconds, string method, object argument = null)
        {
            Settings(state).events.Add(new StandIn.AnimatorEvent { time = seconds, method = method, argument = argument });
            return this;
        }

        public Animator SetDefaultState(string state)
        {
            _defaultState = state;
            if (_state == null && isActiveAndEnabled) Play(state);
            return this;
        }

        internal override void OnEnableInternal()
        {
            if (_state == null && !string.IsNullOrEmpty(_defaultState)) Play(_defaultState);
        }

        /// <summary>Advances every enabled Animator on an active object; called by the host loop after Update.</summary>
        internal static void UpdateAll(float dt)
        {
            List<Animator> live = GameObject.All.ToList()
                .Where(g => g.activeInHierarchy)
                .SelectMany(g => g._components.OfType<Animator>())
                .ToList();
            foreach (Animator animator in live)
            {
                if (!animator._destroyed && animator.isActiveAndEnabled) animator.Advance(dt);
            }
        }

        private void Advance(float dt)
        {
            if (_state == null) return;
            StandIn.AnimatorState settings = Find(_state);
            float length = settings?.length > 0f ? settings.length : 1f;
            float from = _normalizedTime;
            bool inclusive = _eventsFromStart;
            _normalizedTime += dt * speed / length;
            _eventsFromStart = false;
            if (settings == null || settings.events.Count == 0 || _normalizedTime < from) return;

            var due = new List<(float at, StandIn.AnimatorEvent e)>();
            int lastPass = settings.loop ? (int)Math.Floor(_normalizedTime) : 0;
            for (int pass = settings.loop ? Math.Max(0, (int)Math.Floor(from)) : 0; pass <= lastPass; pass++)
            {
                foreach (StandIn.AnimatorEvent e in settings.events)
                {
                    float at = pass + e.time / length;
                    if ((at > from || (inclusive && at == from)) && at <= _normalizedTime) due.Add((at, e));
                }
            }

            int playCount = _playCount;
            foreach (var (_, e) in due.OrderBy(d => d.at))
            {
                // An event that plays another state (or destroys this one) ends this pass.
                if (_playCount != playCount || _destroyed || !isActiveAndEnabled) break;
                gameObject.SendMessage(e.method, e.argument, SendMessageOptions.DontRequireReceiver);
            }
        }

        private StandIn.AnimatorState Find(string state) => _states.FirstOrDefault(s => s.name == state);

        private StandIn.AnimatorState Settings(string state)
        {
            StandIn.AnimatorState settings = Find(state);
            if (settings == null)
            {
                settings = new StandIn.AnimatorState { name = state };
                _states.Add(settings);
            }
            return settings;
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; }

        public bool IsName(string name) => _name != null && _name == name;
    }
}

namespace StandIn
{
    /// <summary>Host-side settings of one Animator state: clip length in seconds, looping, animation events.</summary>
    [Serializable]
    public class AnimatorState
    {
        public string name;
        public float length = 1f;
        public bool loop;
        public List<AnimatorEvent> events = new List<AnimatorEvent>();
    }

    /// <summary>An animation event: time in seconds from the state's start, the method sent and its argument.</summary>
    [Serializable]
    public class AnimatorEvent
    {
        public float time;
        public string method;
        public object argument;
    }
}
