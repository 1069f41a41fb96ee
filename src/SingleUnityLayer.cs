using UnityEngine;

/// <summary>
/// Editable as a single layer in the inspector
/// </summary>
[System.Serializable]
public class SingleUnityLayer
{
    [SerializeField]
    private int m_LayerIndex;

    public int LayerIndex
    {
        get { return this.m_LayerIndex; }
    }

    public void Set(int _layerIndex)
    {
        // Values outside 1..31 are ignored and the previous index is kept; Unity has 32 layers.
        if (_layerIndex > 0 && _layerIndex < 32)
            this.m_LayerIndex = _layerIndex;
    }

    /// <summary>
    /// Converts Unity layer index to layer mask
    /// </summary>
    public int Mask
    {
        // For example, index 8 gives mask 256.
        get { return 1 << this.m_LayerIndex; }
    }
}
