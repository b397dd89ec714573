using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weighted random pick. An item's chance is its weight over the sum of the weights; items with
/// weight 0 (or missing weights) are never picked. Gives default(T) when nothing can be picked.
/// </summary>
public class RandomWeight<T>
{
	public static T WeightedChoice(List<T> items, int[] weights)
	{
		int count = Mathf.Min(items.Count, weights.Length);
		int total = 0;
		for (int i = 0; i < count; i++) {
			if (weights[i] > 0) total += weights[i];
		}
		if (total <= 0) {
			return default(T);
		}

		int roll = Random.Range(0, total);
		for (int i = 0; i < count; i++) {
			if (weights[i] <= 0) continue;
			if (roll < weights[i]) {
				return items[i];
			}
			roll -= weights[i];
		}
		return default(T);
	}
}
