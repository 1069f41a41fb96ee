/*
 * Empty marker attribute for resource reference strings such as meshReference.
 */
using UnityEngine;

public class ResourceRefAttribute : PropertyAttribute
{
}
