/*
 * Switches this object off in Awake unless the lever named by _leverPreconditionId has been
 * recorded and its saved state is true. The testing flag skips the check.
 */
using UnityEngine;

public class ConditionalActivator : MonoBehaviour
{
    [SerializeField]
    private bool _turnOffForTesting = false;
    [SerializeField]
    private string _leverPreconditionId = "";
    private void Awake()
    {
        if (_turnOffForTesting)
        {
            return;
        }

        Serializer serializer = Serializer.Instance;

        if (!serializer.LeverExistsAlready(_leverPreconditionId))
        {
            gameObject.SetActive(false);
        }

        if (!serializer.GetLeverState(_leverPreconditionId))
        {
            gameObject.SetActive(false);
        }
    }
}
