/*
 * Base for monitors that compare a counted event against amount using Operator and then activate
 * the listed Activatables; subclasses override Init and ResetRuntime.
 */
using UnityEngine;

public class EventMonitor : MonoBehaviour
{
	public enum OPERATORS
	{
		Equal,
		Less,
		Greater,
		Less_Equal,
		Greater_Equal
	}

	public OPERATORS Operator;

	public Activatable[] activators;

	public int amount = 1;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public virtual void Init()
	{
	}

	public virtual void ResetRuntime()
	{
	}
}
