/*
 * A MonoBehaviour whose Start and Update hooks have empty bodies.
 */
using UnityEngine;

public class ActivationTrigger : MonoBehaviour
{

	void Start()
	{

	}

	void Update()
	{

	}
}
