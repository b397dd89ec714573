/*
 * Freezes the Animator at Start and resumes it at normal speed once more than offset seconds have
 * passed.
 */
using UnityEngine;

public class AnimationOffset : MonoBehaviour
{
	public float offset;

	public string stateName = string.Empty;

	private float timer;

	private bool isFinished;

	private Animator anim;

	private void Start()
	{
		anim = GetComponent<Animator>();
		if (anim != null)
		{
			anim.speed = 0f;
		}
	}

	private void Update()
	{
		// After release, isFinished stops both branches from doing anything useful; the timer
		// keeps counting.
		if (timer > offset && !isFinished)
		{
			isFinished = true;
			if (anim != null)
			{
				anim.speed = 1f;
			}
		}
		else
		{
			timer += Time.deltaTime;
		}
	}
}
