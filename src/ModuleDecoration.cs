/*
 * Serializable wrapper holding one addressable asset reference for a module decoration.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
public class ModuleDecoration {

    public AssetReference moduleDecorationRef;

}
