using UnityEngine;

/// <summary>
/// A class that manages the pausing and resuming of animations of GameObject Elements in the current scene. 
/// </summary>
public class PauseManager : MonoBehaviour
{

    private static PauseManager instance;
    private bool _isPausedInCutScene;

    /// <summary>
    /// InputManager reads this flag to block opening the pause menu. PauseAll and ResumeAll never
    /// change it.
    /// </summary>
    public bool IsPausedInCutScene
    {
        get { return _isPausedInCutScene; }

        set
        {
            _isPausedInCutScene = value;
        }
    }

    public static PauseManager Instance
    {
        get
        {
            if (instance == null)
            {
                //Instantiate New Object and add component
                GameObject managerObject = new GameObject();
                instance = managerObject.AddComponent<PauseManager>();
                managerObject.name = "PauseManager";

                //Add object to Parent of Singeltons
                GameObject parent = GameObject.FindGameObjectWithTag("Singletons");

                if (parent == null)
                {
                    parent = new GameObject();
                    parent.name = "ProvingPathSingletons";
                    parent.tag = "Singletons";
                    ResetManager.Instance.AddToDontDestroy(parent);
                    DontDestroyOnLoad(parent);
                }
                
                managerObject.transform.parent = parent.transform;
            }
            return instance;
        }
    }

    private void Awake()
    {
        // The first instance is kept while it lives. A later PauseManager's Awake replaces it only once it was destroyed.
        instance = instance == null ? this : instance;
    }

    /// <summary>
    /// Modifies the behavior and plays the pause animationState for all tagged Bullets in the scene.
    /// </summary>
    public void PauseAllBullets()
    {
        foreach (GameObject b in UtilityManager.Instance.GetAllBullets())
        {
            // Every bullet returned must carry an IBullet component, otherwise this throws.
            b.GetComponent<IBullet>().PauseBullet();
        }
    }

    /// <summary>
    /// Modifies the behavior and plays the pause animationState for all tagged Entity objects in the scene.
    /// </summary>
    public void PauseAllEntities(bool pauseAnimation = true)
    {
        // Non-player entities pause first, then the player, then bullets.
        PauseEnemies(pauseAnimation);
        PauseNpcs(pauseAnimation);
        PausePlayer(pauseAnimation);
        PauseAllBullets();
    }

    /// <summary>
    /// The player and bullets keep running.
    /// </summary>
    public void PauseAllNonPlayerEntities(bool pauseAnimation = true)
    {
        PauseNpcs(pauseAnimation);
        PauseEnemies(pauseAnimation);
    }

    public void PausePlayer(bool pauseAnimation = true)
    {
        GameObject player = UtilityManager.Instance.GetPlayer();
        PauseEntity(player, pauseAnimation);
    }


    public void PauseEnemies(bool pauseAnimation = true)
    {
        UtilityManager.Instance.GetAllEnemies().ForEach(delegate (GameObject e)
        {
            PauseEntity(e, pauseAnimation);
        });
    }
    public void PauseNpcs(bool pauseAnimation = true)
    {
        UtilityManager.Instance.GetAllNpc().ForEach(delegate (GameObject e)
        {
            PauseEntity(e, pauseAnimation);
        });
    }

    private void PauseEntity(GameObject entity, bool pauseAnimation = true)
    {
        // Inactive entities are skipped on both pause and resume. An entity activated while paused
        // is still resumed.
        if (!entity.activeSelf)
        {
            return;
        }
        // With pauseAnimation false only physics freezes. ResumeEntity always resumes the
        // animation anyway.
        if (pauseAnimation)
        {
            entity.GetComponent<EntityController>().PauseAnimation();
        }
        // Every entity needs both EntityController and UnityPhysics, otherwise this throws.
        entity.GetComponent<EntityController>().PauseRigidBody();
        entity.GetComponent<UnityPhysics>().enabled = false;
    }

    public void PauseIdleObjects()
    {
        //Modifies the behaviour for Idle Objects in the scene
        UtilityManager.Instance.GetAllIdleObjects().ForEach(delegate (Animator o)
        {
            // A disabled Animator holds its current pose until it is enabled again.
            o.enabled = false;
        });
    }

    /// <summary>
    /// Modifies the behavior and plays the pauseState for all relevant manual pausable GameObjects
    /// in the scene by calling more specified shorter methods.
    /// This method is used, when pausing immediately with no transition animation or any other transition.
    /// (f.e. menu transitions)
    /// </summary>
    public void PauseAll()
    {
        // This pauses bullets as well. Entities are paused with their animation.
        PauseAllEntities();
        PauseIdleObjects();
    }

    /// <summary>
    /// Modifies the behavior and plays the startState for the player GameObject in the scene.
    /// </summary>
    public void ResumePlayer()
    {
        GameObject player = UtilityManager.Instance.GetPlayer();
        ResumeEntity(player);
    }

    /// <summary>
    /// Modifies the behavior and plays the startState for Enemy GameObjects tagged as "Entity" with the script "Enemy" in the current scene
    /// </summary>
    public void ResumeEnemies()
    {
        UtilityManager.Instance.GetAllEnemies().ForEach(delegate (GameObject e)
        {
            ResumeEntity(e);
        });
    }

    /// <summary>
    /// Modifies the behavior and plays the startState for Npc GameObjects tagged as "Entity" with the script "Npc" in the current scene
    /// </summary>
    public void ResumeNpcs()
    {
        UtilityManager.Instance.GetAllNpc().ForEach(delegate (GameObject e)
        {
            ResumeEntity(e);
        });
    }

    /// <summary>
    /// Modifies the behavior and plays the startState for Bullets in the current scene.
    /// </summary>
    public void ResumeAllBullets()
    {
        foreach (GameObject b in UtilityManager.Instance.GetAllBullets())
        {
            b.GetComponent<IBullet>().ResumBullet();
        }
    }

    /// <summary>
    /// Modifies the behavior and plays the startState for tagged Entities in the current scene.
    /// </summary>
    public void ResumeAllEntities()
    {
        // Resuming follows the same order as pausing: non-player entities, then the player, then
        // bullets.
        ResumeEnemies();
        ResumeNpcs();
        ResumePlayer();
        ResumeAllBullets();
    }

    public void ResumeAllNonPlayerEntities()
    {
        ResumeEnemies();
        ResumeNpcs();
    }

    private void ResumeEntity(GameObject entity)
    {
        if (!entity.activeSelf)
        {
            return;
        }
        // Resuming runs in the reverse order of PauseEntity, with physics turned on before the
        // rigid body and animation resume.
        entity.GetComponent<UnityPhysics>().enabled = true;
        EntityController entityController = entity.GetComponent<EntityController>();
        entityController.ResumeAnimation();
        entityController.ResumeRigidBody();
    }

    public void ResumeIdleObjects()
    {
        //Modifies the behaviour for Idle Objects in the scene
        UtilityManager.Instance.GetAllIdleObjects().ForEach(delegate (Animator o)
        {
            o.enabled = true;
        });
    }

    /// <summary>
    /// Modifies the behavior and plays the startState for tagged Entities and tagged Bullets in the current scene
    /// by calling more specified shorter methods.
    /// </summary>
    public void ResumeAll()
    {
        ResumeAllEntities();
        ResumeIdleObjects();
    }
}
