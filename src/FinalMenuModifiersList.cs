/*
 * Shows the level modifiers that are currently active, one per line, in a text box inside a
 * container that grows with the text. The list is rebuilt when the component is enabled, when the
 * language changes and when the modifiers bitmask differs from the one last shown.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuModifiersList : MonoBehaviour
{
    private void OnEnable()
    {
        this.Setup();
        // Removing before adding keeps a single subscription when the component is enabled more
        // than once.
        LocalizationManager.OnLocalizeEvent -= new LocalizationManager.OnLocalizeCallback(this.OnLocalize);
        LocalizationManager.OnLocalizeEvent += new LocalizationManager.OnLocalizeCallback(this.OnLocalize);
    }

    private void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= new LocalizationManager.OnLocalizeCallback(this.OnLocalize);
    }

    public void OnLocalize()
    {
        this.Setup();
    }

    private void LateUpdate()
    {
        if (LevelModifiers.ModifiersBitmask != this.modifiersBitmask)
        {
            this.Setup();
        }
    }

    [ContextMenu("Setup")]
    private void Setup()
    {
        this.modifiersBitmask = LevelModifiers.ModifiersBitmask;
        int activeCount;
        string[] activeNames = LevelModifiers.GetActiveNames(this.isForUGCLevels, out activeCount);
        int nameCount = activeCount;
        string modifierLines = "";
        if (nameCount > 0)
        {
            // Every name except the last is followed by a newline, and all of them are translated
            // and upper-cased; with no active modifiers the text is empty.
            for (int i = 0; i < nameCount - 1; i++)
            {
                modifierLines = modifierLines + LocalisationManager.Translate(activeNames[i].ToUpper()).ToUpper() + "\n";
            }
            modifierLines += LocalisationManager.Translate(activeNames[nameCount - 1]).ToUpper();
        }
        this.listText.text = modifierLines;
        // The height is the text's preferred height plus 100, but never below 300: a text of 150
        // gives 300, a text of 260 gives 360.
        this.containerTransform.sizeDelta = new Vector2(this.containerTransform.sizeDelta.x, Mathf.Max(MinContainerSize, this.listText.preferredHeight + AdditionalContainerSize));
    }

    private const float AdditionalContainerSize = 100f;

    private const float MinContainerSize = 300f;

    public RectTransform containerTransform;

    public Text listText;

    public bool isForUGCLevels;

    private ulong modifiersBitmask;
}
