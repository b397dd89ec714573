/*
 * Replaces the base stats widget's bars with text pop lines: each of the four stat update
 * overrides turns its old and new values into a localized label followed by a signed change. After
 * a start delay, and once four updates have been counted, DoStatChangePops spawns one pop line per
 * recorded change, spaced by a fixed interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterStatChangePopper : CharacterStatsWidget
{
	public GameObject statChangePopLinePrefab;
	public RectTransform statChangePopLineParent;

	protected List<string> statChanges;
	protected int statCount;

	public float statChangePopStartDelay = 1f;
	public float statChangePopInterval = .15f;

	public override void Init(BaseWindow win, string sKey)
	{
		// The list is created before base.Init, so any stat update that call causes has a list to
		// add to.
		statChanges = new List<string>();
		base.Init(win, sKey);
	}

	public override void UpdateDisplay(Dictionary<string, string> uiState)
	{
		base.UpdateDisplay (uiState);

		StartCoroutine (DoStatChangePops ());
	}

	protected IEnumerator DoStatChangePops()
	{
		yield return new WaitForSeconds (statChangePopStartDelay);

		// Waits until four stat updates have been counted; unchanged stats add no line but still
		// count.
		while (statCount < 4)
		{
			yield return new WaitForEndOfFrame();
		}

		foreach (string statChg in statChanges)
		{
			if (statChangePopLinePrefab != null && statChangePopLineParent != null)
			{
				// create a new pop line
				GameObject temp = Instantiate(statChangePopLinePrefab);
				StatChangePopLine plc = temp.GetComponent<StatChangePopLine>();
				if (plc != null)
				{
					plc.SetText(statChg);
					temp.transform.SetParent(statChangePopLineParent, false);
				}
			}

			// The interval is waited after each change, even when no line could be created.
			yield return new WaitForSeconds(statChangePopInterval);
		}

		yield return null;
	}

	public override void UpdateHealthStatBar(int oldVal, int newVal, int div)
	{
		CreateStatPopLineString(oldVal, newVal, "auto_key_health_cln");
	}
	public override void UpdateAttackStatBar(int oldVal, int newVal, int div)
	{
		CreateStatPopLineString(oldVal, newVal, "auto_key_attack_cln");
	}
	public override void UpdateEnergyStatBar(int oldVal, int newVal, int div)
	{
		CreateStatPopLineString(oldVal, newVal, "auto_key_super_cln");
	}
	public override void UpdateArmorStatBar(int oldVal, int newVal, int div)
	{
		CreateStatPopLineString(oldVal, newVal, "auto_key_armor_cln");
	}
	
	protected void CreateStatPopLineString(int oldVal, int newVal, string locKey)
	{
		// Example: going from 10 to 7 gives -3, and the line is the localized label followed by
		// "-3"; going from 10 to 12 gives "+2".
		int diffs = (newVal - oldVal);
		if (diffs != 0)
		{
			string diffText = string.Empty;
			if (diffs > 0)
			{
				diffText = "+" + diffs.ToString();
			}
			else
			{
				diffText = "-" + (-diffs).ToString();
			}
			
			string popLine = LocalizationManager.Instance.GetLocalizedString(locKey, string.Empty) + diffText;
			statChanges.Add(popLine);
		}
		
		statCount++;
	}
}
