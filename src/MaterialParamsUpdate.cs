/*
 * Plays a slice of MaterialParams segments one after another on currentRenderer, which must hold a
 * renderer while a slice plays. A segment drives a float parameter when its start and end values
 * differ, and a color parameter otherwise. Set loads the slice and restarts at its first segment,
 * Update advances it each frame, and Reset jumps to the last segment's end value and stops.
 */
using UnityEngine;

public class MaterialParamsUpdate : MonoBehaviour
{
	[HideInInspector]
	public Renderer currentRenderer;

	protected float matCurTime;

	protected float matCurValue;

	protected MaterialParams.MaterialValues[] matValueList;

	protected int curMatValueIndex;

	public void Set(int startIndex, int endIndex, MaterialParams matParams)
	{
		// Slots past the end of matParams.list stay null: indices 2 to 4 with a four-entry list
		// fill two of three slots, and Update stops at the first null.
		this.matValueList = new MaterialParams.MaterialValues[endIndex - startIndex + 1];
		for (int i = startIndex; i <= endIndex && i < matParams.list.Length; i++)
		{
			this.matValueList[i - startIndex] = matParams.list[i];
		}
		this.curMatValueIndex = 0;
		this.matCurTime = 0f;
	}

	public void Reset()
	{
		if (this.matValueList != null)
		{
			// Null slots left by Set are skipped, so the last real entry's end value is used.
			int lastIndex = this.matValueList.Length - 1;
			while (lastIndex >= 0 && this.matValueList[lastIndex] == null)
			{
				lastIndex--;
			}
			if (lastIndex >= 0)
			{
				MaterialParams.MaterialValues materialValues = this.matValueList[lastIndex];
				if (materialValues.startValue != materialValues.endValue)
				{
					this.currentRenderer.material.SetFloat(materialValues.paramName, materialValues.endValue);
				}
				else
				{
					this.currentRenderer.material.SetColor(materialValues.paramName, materialValues.endColor);
				}
			}
			this.matValueList = null;
		}
	}

	private void Update()
	{
		if (this.matValueList != null)
		{
			this.matCurTime += Time.deltaTime;
			MaterialParams.MaterialValues materialValues = this.matValueList[this.curMatValueIndex];
			if (materialValues == null)
			{
				this.curMatValueIndex = 0;
				this.matValueList = null;
				return;
			}
			// The segment writes only while time is between startTime and startTime + endTime
			// seconds after it began.
			if (this.matCurTime > materialValues.startTime && this.matCurTime < materialValues.startTime + materialValues.endTime)
			{
				float t = (this.matCurTime - materialValues.startTime) / (materialValues.endTime - materialValues.startTime);
				if (materialValues.startValue != materialValues.endValue)
				{
					this.currentRenderer.material.SetFloat(materialValues.paramName, Mathf.Lerp(materialValues.startValue, materialValues.endValue, t));
				}
				else
				{
					this.currentRenderer.material.SetColor(materialValues.paramName, materialValues.startColor + (materialValues.endColor - materialValues.startColor) * t);
				}
			}
			else if (this.matCurTime >= materialValues.startTime + materialValues.endTime)
			{
				// Time restarts at zero for each segment, so the next segment's startTime counts
				// from the end of this one.
				this.matCurTime = 0f;
				if (this.curMatValueIndex < this.matValueList.Length - 1)
				{
					this.curMatValueIndex++;
				}
				else
				{
					this.curMatValueIndex = 0;
					this.matValueList = null;
				}
			}
		}
	}
}
