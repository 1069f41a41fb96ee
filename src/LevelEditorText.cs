/*
 * Shows editable text on a TextMeshPro object, sized and coloured from the prop's saved extra
 * info. In play mode, OnEnable reads that info through ReadInfoAndSetup. In the editor it either
 * shows a placeholder string or lets LevelEditor fill the text from the proxy, then calls Setup.
 * Setup copies the fields into the rect width and the TextMeshPro settings, so the fields must be
 * set before it runs.
 */
using TMPro;
using UnityEngine;

public class LevelEditorText : MonoBehaviour
{
    public TextMeshPro text;

    public float width;

    public float fontSize;

    public float outlineWidth;

    public string textString;

    public Color32 textColour;

    public Color32 textOutlineColour;

    public Renderer[] iconRenderers;

    public void OnEnable()
    {
        if (GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            UGCExtraObjectInfo extraObjectInfo = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, LevelEditorPlay.LastCreatedItemIndex, -1, false, true);
            ReadInfoAndSetup(extraObjectInfo);
        }
        else if (LevelEditor.Instance)
        {
            LevelEditorProxy proxy = GetComponent<LevelEditorProxy>();
            if (proxy)
            {
                // Without saved info, the text gets the placeholder string; Setup still runs with
                // the other fields as they are.
                if (LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(proxy.id, -1, proxy.levelEditorObject.objectIndex, false, false) == null)
                {
                    textString = "Your text here";
                }
                else
                {
                    LevelEditor.SetTextOnLevelEditorTextProxy(base.gameObject, proxy.id, proxy.levelEditorObject.objectIndex);
                }
            }
            Setup();
        }
        // Icon renderers are hidden only in play mode, so the editor still shows them.
        if (GameManager.IsUGC && LevelEditorPlay.Instance)
        {
            for (int i = 0; i < iconRenderers.Length; i++)
            {
                iconRenderers[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Null info skips all reading but still calls Setup with the current fields.
    /// </summary>
    public void ReadInfoAndSetup(UGCExtraObjectInfo extraInfo)
    {
        if (extraInfo != null)
        {
            // Each value is clamped: width to 0.1–1000, font size and outline width to 0.1–100.
            // Example: a saved width of 0 becomes 0.1.
            if (extraInfo.floatValues != null && extraInfo.floatValues.Length > 2)
            {
                width = extraInfo.floatValues[0].value;
                if (width < 0.1f)
                {
                    width = 0.1f;
                }
                if (width > 1000f)
                {
                    width = 1000f;
                }
                fontSize = extraInfo.floatValues[1].value;
                if (fontSize < 0.1f)
                {
                    fontSize = 0.1f;
                }
                if (fontSize > 100f)
                {
                    fontSize = 100f;
                }
                outlineWidth = extraInfo.floatValues[2].value;
                if (outlineWidth < 0.1f)
                {
                    outlineWidth = 0.1f;
                }
                if (outlineWidth > 100f)
                {
                    outlineWidth = 100f;
                }
            }
            // Colours need all six ints, face RGB then outline RGB. Each is cast to byte, so 300
            // becomes 44, and alpha is always 255.
            if (extraInfo.intValues != null && extraInfo.intValues.Length > 5)
            {
                int red = extraInfo.intValues[0].value;
                int green = extraInfo.intValues[1].value;
                int blue = extraInfo.intValues[2].value;
                textColour = new Color32((byte)red, (byte)green, (byte)blue, byte.MaxValue);
                red = extraInfo.intValues[3].value;
                green = extraInfo.intValues[4].value;
                blue = extraInfo.intValues[5].value;
                textOutlineColour = new Color32((byte)red, (byte)green, (byte)blue, byte.MaxValue);
            }
            if (extraInfo.stringValues != null && extraInfo.stringValues.Length != 0)
            {
                // Turns the stored two-character sequence backslash-n into real line breaks.
                textString = extraInfo.stringValues[0].value.Replace("\\n", "\n");
            }
        }
        Setup();
    }

    public void Setup()
    {
        RectTransform textRect = GetComponent<RectTransform>();
        Vector2 sizeDelta = textRect.sizeDelta;
        // Only the rect's width is set; its height is kept.
        sizeDelta.x = width;
        textRect.sizeDelta = sizeDelta;
        text.fontSize = fontSize;
        text.text = textString;
        text.faceColor = textColour;
        text.outlineColor = textOutlineColour;
        text.outlineWidth = outlineWidth;
    }
}
