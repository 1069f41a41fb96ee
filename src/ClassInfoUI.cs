/*
 * Panel describing a player class. It is shown and hidden by setting its canvas group's alpha, and
 * it starts hidden in Awake. SetToClass fills it with the translated class, ability and power
 * names, four stat bars scaled by the class multipliers, and the matching icons. Power icons come
 * from the radial menu's lookup by power type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClassInfoUI : MonoBehaviour
{
    private CanvasGroup canvasGroup;
    public Text className;

    public Text ability;

    public Text power1;
    public Text power2;
    public Text power3;

    public Image abilityImage;

    public Image power1Image;
    public Image power2Image;
    public Image power3Image;

    public Sprite[] qAbilitiesSprites;
    public Sprite[] power1Sprites;
    public Sprite[] power2Sprites;
    public Sprite[] power3Sprites;

    public RectTransform healthBar;
    public RectTransform damageBar;
    public RectTransform speedBar;
    public RectTransform weaponDurabilityBar;
    /// <summary>
    /// Full bar width in UI units. Each bar keeps a fixed 20% of this width as a floor and scales
    /// the other 80% by where the stat sits in its range.
    /// </summary>
    private float BarWidth = 672f;
    private float BarHeight = 22f;
    public PowersRadialMenu powersRadialMenu;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        Hide();
    }

    public void Show()
    {
        canvasGroup.alpha = 1f;
    }

    public void Hide()
    {
        canvasGroup.alpha = 0f;
    }

    public void SetToClass(PTTRPlayer.Class playerClass, PTTRPlayer.PlayerClass classType)
    {
        className.text = LocalisationManager.Translate(playerClass.name);

        // Reads exactly three powers from the class, at indices 0 to 2.
        power1.text = playerClass.powers[0].NameTranslated;
        power2.text = playerClass.powers[1].NameTranslated;
        power3.text = playerClass.powers[2].NameTranslated;

        // Example: a health multiplier exactly midway between the lowest and highest base health
        // gives 672 x 0.8 x 0.5 + 134.4 = 403.2 wide; the lowest gives 134.4 and the highest 672.
        // These three bars are not clamped, so a multiplier outside the range yields a width
        // outside 134.4 to 672.
        healthBar.sizeDelta = new Vector2(
            BarWidth * 0.8f * ((playerClass.healthMultiplier - PTTRPlayer.LowestBaseHealth) / (PTTRPlayer.HighestBaseHealth - PTTRPlayer.LowestBaseHealth)) + BarWidth * 0.2f,
            BarHeight);

        damageBar.sizeDelta = new Vector2(
            BarWidth * 0.8f * ((playerClass.damageMultiplier - PTTRPlayer.LowestBaseDamage) / (PTTRPlayer.HighestBaseDamage - PTTRPlayer.LowestBaseDamage)) + BarWidth * 0.2f,
            BarHeight);

        speedBar.sizeDelta = new Vector2(
            BarWidth * 0.8f * ((playerClass.speedMultiplier - PTTRPlayer.LowestBaseSpeed) / (PTTRPlayer.HighestBaseSpeed - PTTRPlayer.LowestBaseSpeed)) + BarWidth * 0.2f,
            BarHeight);

        // InverseLerp clamps to 0..1, so the durability bar always lands between 134.4 and 672.
        weaponDurabilityBar.sizeDelta = new Vector2(
            BarWidth * 0.8f * Mathf.InverseLerp(PTTRPlayer.LowestBaseWeaponHealth, PTTRPlayer.HighestBaseWeaponHealth, playerClass.weaponHealthMultiplier) + BarWidth * 0.2f,
            BarHeight);

        ability.text = LocalisationManager.Translate(playerClass.abilityName);

        // Classes are paired onto five ability sprites, at indices 0 to 4. A class in none of the
        // pairs leaves the previous sprite in place.
        if (classType == PTTRPlayer.PlayerClass.Brawler || classType == PTTRPlayer.PlayerClass.Mauler)
        {
            abilityImage.sprite = qAbilitiesSprites[0];
        }
        if (classType == PTTRPlayer.PlayerClass.Warlock || classType == PTTRPlayer.PlayerClass.Sorcerer)
        {
            abilityImage.sprite = qAbilitiesSprites[1];
        }
        if (classType == PTTRPlayer.PlayerClass.Corrupted || classType == PTTRPlayer.PlayerClass.Necromancer)
        {
            abilityImage.sprite = qAbilitiesSprites[2];
        }
        if (classType == PTTRPlayer.PlayerClass.Spectre || classType == PTTRPlayer.PlayerClass.Wraith)
        {
            abilityImage.sprite = qAbilitiesSprites[3];
        }
        if (classType == PTTRPlayer.PlayerClass.Vanguard || classType == PTTRPlayer.PlayerClass.Guardian)
        {
            abilityImage.sprite = qAbilitiesSprites[4];
        }


        PowersRadialMenu.Icon i = powersRadialMenu.GetIconForPower(playerClass.powers[0].powerType);
        power1Image.sprite = i.icon;

        i = powersRadialMenu.GetIconForPower(playerClass.powers[1].powerType);
        power2Image.sprite = i.icon;

        i = powersRadialMenu.GetIconForPower(playerClass.powers[2].powerType);
        power3Image.sprite = i.icon;
    }
}
