using UnityEngine;

/// <summary>
/// Marks the vertical content container of a description panel, which the panel's tooltip
/// settings are applied to.
/// </summary>
public class VerticalContentContainer : MonoBehaviour
{
}
