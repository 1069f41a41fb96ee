/*
 * Shows a scroll model whose material slots light up for each boss beaten in the current Beneath
 * save slot. Awake clones the renderer's shared materials so that texture and colour edits affect
 * only this renderer, and OnDestroy destroys those clones. Update eases a _Transparency value
 * shared by all slots toward 1 or 0, following the last FadeIn or FadeOut call. SetScrollEmissives
 * swaps textures and emission from the saved boss counts.
 */
using UnityEngine;

public class FinalMenuBeneathScroll : MonoBehaviour
{
    public Renderer scrollRenderer;
    private Material[] mats;
    /// <summary>
    /// These are material slot indices, so the renderer needs at least five materials. Slot 0
    /// lights only once all four bosses are beaten.
    /// </summary>
    const int bossTheEnd = 1;
    const int bossNecromancer = 4;
    const int bossAbberation = 3;
    const int bossTrickster = 2;

    public Texture2D blankDiffuse;
    public Texture2D bossDiffuse;
    public Texture2D bossEmissive;
    public Texture2D fullDiffuse;
    public Texture2D fullEmissive;

   private bool fadeIn = false;
   private float val = 0;
   /// <summary>
   /// At 1.3 per second, a full fade from 0 to 1 takes about 0.77 seconds.
   /// </summary>
   const float fadeSpeed = 1.3f;

    void Awake()
    {
        Material[] mm = scrollRenderer.sharedMaterials;
        mats = new Material[mm.Length];
        for (int i = 0; i < mm.Length; ++i)
        {
            // These copies are created at runtime, so OnDestroy destroys them by hand.
            mats[i] = new Material(mm[i]);
        }
        scrollRenderer.sharedMaterials = mats;
        val = 0;
        for (int i = 0; i < mats.Length; ++i)
        {
            mats[i].SetFloat("_Transparency", val);
        }
        SetScrollEmissives();
    }

    private void OnDestroy()
    {
        scrollRenderer.enabled = false;
        if (mats != null)
        {
            for (int i = 0; i < mats.Length; ++i)
            {
                if (mats[i] != null)
                {
                    DestroyImmediate(mats[i]);
                    mats[i] = null;
                }
            }
        }
        mats = null;
    }

    void Update()
    {
        // val moves only while it is short of its target, and each step is clamped to the 0 to 1
        // range before every material is updated.
        if (fadeIn && val < 1)
        {
            val += Time.deltaTime * fadeSpeed;
            if( val > 1)
            {
                val = 1;
            }
            for (int i = 0; i < mats.Length; ++i)
            {
                mats[i].SetFloat("_Transparency", val);
            }
        }
        else if( !fadeIn && val > 0)
        {
            val -= Time.deltaTime * fadeSpeed;
            if (val < 0)
            {
                val = 0;
            }
            for (int i = 0; i < mats.Length; ++i)
            {
                mats[i].SetFloat("_Transparency", val);
            }
        }
    }

    public void FadeIn()
   {
       fadeIn = true;
   }

   public void FadeOut()
   {
       fadeIn = false;
   }

   public void SetScrollEmissives()
   {
       // Bosses 1 to 4 map to slots 4, 3, 2 and 1 in that order. A beaten boss gets the boss
       // diffuse and white emission; an unbeaten one gets the blank diffuse and black emission.
       bool beatenBoss1 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0;
       bool beatenBoss2 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss2).GetInt() > 0;
       bool beatenBoss3 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss3).GetInt() > 0;
       bool beatenBoss4 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss4).GetInt() > 0;
       
       // This is skipped while the cloned materials do not exist yet or have been released.
       if (scrollRenderer != null && mats != null)
       {
           mats[bossNecromancer].SetTexture("_MainTex", beatenBoss1 ? bossDiffuse : blankDiffuse);
           mats[bossAbberation].SetTexture("_MainTex", beatenBoss2 ? bossDiffuse : blankDiffuse);
           mats[bossTrickster].SetTexture("_MainTex", beatenBoss3 ? bossDiffuse : blankDiffuse);
           mats[bossTheEnd].SetTexture("_MainTex", beatenBoss4 ? bossDiffuse : blankDiffuse);

           mats[bossNecromancer].SetColor("_EmissionColor", beatenBoss1 ? Color.white : Color.black);
           mats[bossAbberation].SetColor("_EmissionColor", beatenBoss2 ? Color.white : Color.black);
           mats[bossTrickster].SetColor("_EmissionColor", beatenBoss3 ? Color.white : Color.black);
           mats[bossTheEnd].SetColor("_EmissionColor", beatenBoss4 ? Color.white : Color.black);

           // With all four bosses beaten, every slot switches to the full textures. Otherwise slot
           // 0 is blank and dark, and slots 1 and up use the boss emission map.
           if (beatenBoss1 && beatenBoss2 && beatenBoss3 && beatenBoss4)
           {
               for (int i = 0; i < mats.Length; ++i)
               {
                   mats[i].SetTexture("_MainTex", fullDiffuse);
                   mats[i].SetTexture("_EmissionMap", fullEmissive);
               }
               mats[0].SetColor("_EmissionColor", Color.white);
           }
           else
           {
               mats[0].SetTexture("_MainTex", blankDiffuse);
               for (int i = 1; i < mats.Length; ++i)
               {
                   mats[i].SetTexture("_EmissionMap", bossEmissive);
               }
               mats[0].SetColor("_EmissionColor", Color.black);
           }           
       }
   }
}
