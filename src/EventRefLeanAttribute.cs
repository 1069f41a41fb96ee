using UnityEngine;

/// <summary>
/// Marks a string field that holds an FMOD event path.
/// </summary>
public class EventRefLeanAttribute : PropertyAttribute
{
}
