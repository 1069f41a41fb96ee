/*
 * Declares a component with no members of its own.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Rewired.Data;
using UnityEngine.SceneManagement;

public class MotionBlurSettings : MonoBehaviour {  }
