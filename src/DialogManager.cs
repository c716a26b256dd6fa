/*
 * Runs one dialog at a time in an on-screen box, revealing each sentence letter by letter.
 * StartDialog pauses non-player entities, builds a box from a prefab, queues the container's
 * sentences and shows the first one. Update then reads the Rewired "Skip" and "Next" buttons and
 * redraws the partly revealed text every frame. EndDialog resumes entities, clears the active
 * container and sets input back to the in-game state. While a dialog runs, the state lives in
 * _dialogContainer, the sentence queue, _currentSentence and the reveal start time.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used through Instance, which creates the manager on first access and places it under the
/// persistent singleton holder.
/// </summary>
public class DialogManager : MonoBehaviour
{
    private Rewired.Player _player0Input;

    private static DialogManager instance;

    /// <summary>
    /// Holds references to the parts of the current dialog box prefab, taken by child index in
    /// InitDialogBox.
    /// </summary>
    private class DialogContainerObject
    {
        public GameObject DialogObj;
        public TMP_Text Name;
        public TMP_Text DialogText;
        public Image MoodSprite;
        public Animator Animator;


        /// <summary>
        /// Clears the component references, so later DiscoverNewLetters calls skip writing text;
        /// DialogObj is kept.
        /// </summary>
        public void Reset()
        {
            Name = null;
            DialogText = null;
            MoodSprite = null;
            Animator = null;
        }
    }

    /// <summary>
    /// The active dialog; null means no dialog is running, and Update does nothing.
    /// </summary>
    private DialogContainer _dialogContainer;
    private DialogContainerObject _dialogContainerObject;
    private Queue<DialogSentence> _sentences = new Queue<DialogSentence>();
    /// <summary>
    /// Time.time when the current sentence started revealing; the "Next" button sets it far into
    /// the past to reveal everything at once.
    /// </summary>
    private float _displaySentenceStartTimestamp = float.MaxValue;
    private string _currentSentence;
    /// <summary>
    /// About 0.024 s per letter, so 42 letters appear each second.
    /// </summary>
    private const float _timeForOneLetter = 1f / 42f;
    private bool _dialogFinished = false;
    public bool DialogFinished {
        get
        {
            return _dialogFinished;
    }}

    /// <summary>
    /// Creates a "DialogueManager" object on first use and parents it to the "Singletons"-tagged
    /// holder, creating that holder as a persistent object registered with ResetManager if none
    /// exists yet; children of that root survive scene loads.
    /// </summary>
    public static DialogManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject();
                instance = go.AddComponent<DialogManager>();
                go.name = "DialogueManager";

                GameObject singletons = GameObject.FindGameObjectWithTag("Singletons");
                if (singletons == null)
                {
                    singletons = new GameObject();
                    singletons.name = "ProvingPathSingletons";
                    singletons.tag = "Singletons";
                    ResetManager.Instance.AddToDontDestroy(singletons);
                    DontDestroyOnLoad(singletons);
                }
                go.transform.parent = singletons.transform;
            }
            return instance;
        }
    }

    void Awake()
    {
        // Keeps the first instance while it lives; a later Awake replaces it only once it was destroyed.
        instance = instance == null ? this : instance;
        if (_player0Input == null)
        {
            // Input comes only from the Rewired player named "Player0".
            _player0Input = Rewired.ReInput.players.GetPlayer("Player0");
        }
    }

    void Update()
    {
        if (_dialogContainer == null)
        {
            return;
        }
        // Skip ends the whole dialog; the null test keeps a later "Next" in the same frame from
        // acting once EndDialog has cleared the container.
        if (_player0Input.GetButtonDown("Skip") && _dialogContainer != null)
        {
            RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);

            EndDialog();
        }
        if (_player0Input.GetButtonDown("Next") && _dialogContainer != null)
        {
            // The first press finishes the reveal and the second press advances, because the text
            // only equals _currentSentence once no alpha tag is inserted.
            if (_dialogContainerObject.DialogText.text == _currentSentence)
            {
                RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);
                DisplayNextSentence();
            }
            else
            {
                // Time.time + 1000 seconds equals about 42000 letters, so the DiscoverNewLetters
                // call below shows the full sentence in this same frame.
                _displaySentenceStartTimestamp = -1000;
            }
        }

        DiscoverNewLetters();
    }

    /// <summary>
    /// Works out the number of visible letters from the elapsed time and hides the rest with
    /// TextMeshPro's transparent alpha tag, so the full line keeps its layout while it reveals.
    /// </summary>
    private void DiscoverNewLetters()
    {
        string displayText = "";
        float sentenceDisplayTime = Time.time - _displaySentenceStartTimestamp;
        // Example: 0.5 s into a 40-letter sentence gives (int)(0.5 × 42) = 21, so the tag goes at
        // index 21; the cap of Length+1 marks a finished reveal.
        int numberOfShownLetters = Mathf.Min(_currentSentence.Length+1, (int)(sentenceDisplayTime / _timeForOneLetter));
        if (numberOfShownLetters <= _currentSentence.Length)
        {
            displayText = _currentSentence.Insert(numberOfShownLetters, "<alpha=#00>");
        }
        else 
        { 
            displayText = _currentSentence; 
        }

        // After EndDialog has reset the container object, DialogText is null, so this frame writes
        // nothing.
        if (_dialogContainerObject.DialogText != null)
            _dialogContainerObject.DialogText.text = displayText;
    }

    public void StartDialog(DialogContainer dialogContainer)
    {
        _dialogFinished = false;
        PauseManager.Instance.PauseAllNonPlayerEntities(true);
        _dialogContainer = dialogContainer;
        // The box must exist before the animator and DisplayNextSentence use
        // _dialogContainerObject; a new box is built on every call.
        InitDialogBox();

        _dialogContainerObject.Animator.Play("DialogBox_Open");

        RuntimeManager.PlayOneShotAttached("event:/UI/UI_Confirm - V01", gameObject);

        // Drops anything left over from an earlier dialog before this container's sentences are
        // queued.
        _sentences.Clear();

        foreach (DialogSentence sentence in dialogContainer.Sentences)
            _sentences.Enqueue(sentence);
        DisplayNextSentence();
    }
    
    /// <summary>
    /// Ends the dialog when the queue is empty; otherwise shows the next sentence's speaker and
    /// mood and restarts the reveal clock.
    /// </summary>
    public void DisplayNextSentence()
    {
        if (_sentences.Count == 0)
        {
            EndDialog();
            return;
        }

        DialogSentence sentence = _sentences.Dequeue();
        StartNewDialogSentence(sentence);
        
        _currentSentence = sentence.Text;

        _displaySentenceStartTimestamp = Time.time;
    }

    private void StartNewDialogSentence(DialogSentence actSentence)
    {
        if (actSentence.Actor != null)
        {
            _dialogContainerObject.Name.text = actSentence.Actor;
        }
        else
        {
            // An empty actor keeps the Path.Combine call below from receiving null.
            actSentence.Actor = "";
            _dialogContainerObject.Name.text = "";
        }

        if(actSentence.Mood != Mood.None)
        {
            _dialogContainerObject.MoodSprite.GetComponent<Image>().enabled = true;

            // Loads from Resources at "NPCMoodSprites/<actor>/<mood name>"; if the sprite is
            // missing, the box keeps the previous sprite.
            Sprite moodSprite = Resources.Load<Sprite>(Path.Combine("NPCMoodSprites", actSentence.Actor, actSentence.Mood.ToString()));

            if(moodSprite != null)
            {
                _dialogContainerObject.MoodSprite.sprite = moodSprite;
                _dialogContainerObject.MoodSprite.color = new Color(255, 255, 255, 255);
            }
        }
        else
        {
            _dialogContainerObject.MoodSprite.GetComponent<Image>().enabled = false;
        }
    }

    private void InitDialogBox()
    {
        // Parented to the "Canvas"-tagged object with worldPositionStays false, so the prefab
        // keeps its local layout inside the canvas.
        GameObject dialogBoxObj = Instantiate(Resources.Load<GameObject>("UI/DialogBox advanced"), Vector3.zero, Quaternion.identity);
        dialogBoxObj.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);
        Animator anim = dialogBoxObj.GetComponent<Animator>();

        // The prefab's children are expected in the order name text, sentence text, mood image.
        TMP_Text actor = dialogBoxObj.transform.GetChild(0).GetComponent<TMP_Text>();
        TMP_Text sentence = dialogBoxObj.transform.GetChild(1).GetComponent<TMP_Text>();
        Image mood = dialogBoxObj.transform.GetChild(2).GetComponent<Image>();

        _dialogContainerObject = new DialogContainerObject
        {
            DialogObj = dialogBoxObj,
            Animator = anim,
            DialogText = sentence,
            Name = actor,
            MoodSprite = mood
        };
    }

    /// <summary>
    /// Can run from Skip, from an empty queue, or from other callers; it marks DialogFinished for
    /// code that polls it.
    /// </summary>
    public void EndDialog()
    {
        if (_dialogContainerObject.Animator != null)
        {
            _dialogContainerObject.Animator.Play("DialogBox_Close");
        }
        PauseManager.Instance.ResumeAllEntities();
        _dialogFinished = true;
        _dialogContainer = null;
        ResetDialogObject();
    }

    private void ResetDialogObject()
    {
        _dialogContainerObject?.Reset();
        InputManager.Instance.ChangeStateTo(GameState.InGame);
    }
}
