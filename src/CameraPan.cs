/*
 * Moves the attached camera in its own local X and Y at moveSpeed units per second while A/D or
 * W/S are held.
 */
using UnityEngine;

public class CameraPan : MonoBehaviour
{
	public float moveSpeed = 5f;

	// Update is called once per frame
	void Update ()
	{
		// The else-if means A wins over D and W wins over S when both keys are held.
		if(Input.GetKey(KeyCode.A))
		{
			GetComponent<Camera>().transform.Translate(-moveSpeed * Time.deltaTime, 0, 0);
		}
		else if(Input.GetKey(KeyCode.D))
		{
			GetComponent<Camera>().transform.Translate(moveSpeed * Time.deltaTime, 0, 0);
		}

		if(Input.GetKey(KeyCode.W))
		{
			GetComponent<Camera>().transform.Translate(0, moveSpeed * Time.deltaTime, 0);
		}
		else if(Input.GetKey(KeyCode.S))
		{
			GetComponent<Camera>().transform.Translate(0, -moveSpeed * Time.deltaTime, 0);
		}
	}
}
