/*
 * Holds timed material-parameter segments and hands a slice of them to the MaterialParamsUpdate
 * found among its parents; in the animation event, the float parameter, truncated, gives the first
 * index and the int parameter the last.
 */
using System;
using UnityEngine;

public class MaterialParams : MonoBehaviour
{
	[Serializable]
	public class MaterialValues
	{
		public string paramName = "_Test";

		public float startTime;

		public float endTime = 1f;

		public float startValue;

		public float endValue = 1f;

		public Color startColor;

		public Color endColor;
	}

	public MaterialParams.MaterialValues[] list;

	private MaterialParamsUpdate materialParamsUpdate;

	private void Start()
	{
		this.materialParamsUpdate = SceneUtils.GetComponentInParent<MaterialParamsUpdate>(this);
	}

	public void MaterialParamsRun(AnimationEvent animEvent)
	{
		int startIndex = (int)animEvent.floatParameter;
		int endIndex = animEvent.intParameter;
		this.materialParamsUpdate.Set(startIndex, endIndex, this);
	}
}
