using UnityEngine;

/// <summary>
/// Marks a racing car, a player's or an AI competitor's, so that FindObjectsOfType counts it.
/// </summary>
public class Car : MonoBehaviour
{
}
