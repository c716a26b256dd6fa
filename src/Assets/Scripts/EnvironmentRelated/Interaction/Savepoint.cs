using FMODUnity;
using UnityEngine;

namespace Assets.Scripts.EnvironmentRelated.Interaction
{
    /// <summary>
    /// A trigger for a savepoint
    /// </summary>
    internal class Savepoint : MonoBehaviour, ITriggerable
    {
        /// <summary>
        /// The animator of this object. Must be assigned.
        /// </summary>
        public Animator Anim;

        public string RoomId;
	
        /// <summary>
        /// The animator of the UI object that is used to display the success message after save.
        /// Found by tag on awake.
        /// </summary>
        private Animator _messageAnim; 

        /// <summary>
        /// This is set once at first trigger event.
        /// </summary>
        private bool _hasAlreadyBeenTriggered = false;
    
        [SerializeField, EventRef]
        private string _savePointSound;

        public void Awake()
        {
            // Requires an object tagged MessageUI with an Animator somewhere in its children.
            // Without it, Awake throws and the savepoint cannot work.
            _messageAnim = GameObject.FindGameObjectWithTag("MessageUI")?.gameObject.GetComponentInChildren<Animator>();

            if (_messageAnim == null)
                throw new System.Exception("Cant Find UI Message Object.");
        }
    
        /// <summary>
        /// Allows other scripts to reset the state of the savepoint
        /// Important for serialization process
        /// </summary>
        public void SetHasAlreadyBeenTriggeredState(bool value)
        {
            // Lets saved progress restore the flag, so an already used savepoint stays inactive
            // after loading.
            _hasAlreadyBeenTriggered = value;
        }

        /// <summary>
        /// Triggers the Savepoint.
        /// Note: Does nothing if it already has been triggered
        /// </summary>
        /// <param name="message">Optional message</param>
        public void Trigger(string message)
        {
            //Don't allow more than one trigger
            if(_hasAlreadyBeenTriggered)
                return;

            // The flag is set before any side effect, so a second Trigger during the calls below
            // returns early.
            _hasAlreadyBeenTriggered = true;
        
            //Activates the savepoint ~ animation playback / Hp / etc
            Anim.SetTrigger("ActivateTrigger");
            _messageAnim.SetTrigger("FadeInOutTrigger");

            // Requires an object tagged Player that carries both EntityController and EntityStats.
            var player = GameObject.FindGameObjectWithTag("Player");
        
            //Heal the entity
            player.GetComponent<EntityController>().ReceiveHp(9999);
            player.GetComponent<EntityController>().ClearFlux();

            RuntimeManager.PlayOneShotAttached(_savePointSound, gameObject);

            //Serialize this shit yo
            var serializer = Serializer.Instance;
            // Stats and room are staged first, and Serialize then writes them together. This keeps
            // the order, so the save holds this room and these stats.
            serializer.SavePlayerStats(player.GetComponent<EntityStats>());
            serializer.UpdatePlayerRoomId(RoomId);
            serializer.Serialize();
        }

        /// <summary>
        /// Checks if this savepoint has been triggered already.
        /// Needed for serialization.
        /// </summary>
        public bool HasAlreadyBeenTriggered()
        {
            return _hasAlreadyBeenTriggered;
        }    
    }
}
