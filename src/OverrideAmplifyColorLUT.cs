/*
 * Chooses a post-processing profile for the current level and assigns it to the PostProcessVolume
 * on the same object. OnEnable starts a coroutine that reduces the active scene's name to a level
 * key and applies special cases in a fixed order. It then takes the first entry of postProfilesNew
 * whose name ends with that key, falling back to normalPostProfileNew. The component runs in edit
 * mode too, but the volume is changed only while playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class OverrideAmplifyColorLUT : MonoBehaviour
{
    public Texture2D normalLUT;
    public PostProcessingProfile normalPostProfile;
    public PostProcessProfile normalPostProfileNew;

    public Texture2D[] lutTextures;
    public PostProcessingProfile[] postProfiles;
    public PostProcessProfile[] postProfilesNew;
    public PostProcessProfile[] postProfilesNewLowEnd;

    private void OnEnable()
    {
        StartCoroutine(FindAndSetLUT());
    }

    public IEnumerator FindAndSetLUT()
    {
        if (postProfilesNew != null)
        {
            PostProcessProfile levelPostProfileNew = normalPostProfileNew;
            string levelName = null;
            levelName = SceneManager.GetActiveScene().name;

            // Suffix stripping turns "Disco-Challenge" into "Disco". Replace removes every
            // occurrence of the text, not only the trailing one.
            if (levelName.EndsWith("-Challenge"))
            {
                levelName = levelName.Replace("-Challenge", "");
            }
            if (levelName.EndsWith("-Standard"))
            {
                levelName = levelName.Replace("-Standard", "");
            }

            if (levelName == "PirateCove" && PaintTheTownRed.PirateCoveNight)
            {
                levelName = "PirateCoveNight";
            }
            // The one-frame wait happens only on this path, before the Beneath state is read. In
            // area 4, trickster rooms 0–3 map to fixed level keys and any other room maps to
            // Arena. Other areas use their tag with a "Beneath-" prefix.
            if (GameManager.IsBeneath && !GameManager.IsBeneathHub)
            {
                yield return null;
                if (Beneath.CurrentArea == 4)
                {
                    if (Beneath.CurrentTricksterRoom == 0)
                    {
                        levelName = "BikerBar";
                    }
                    else if (Beneath.CurrentTricksterRoom == 1)
                    {
                        levelName = "Disco";
                    }
                    else if (Beneath.CurrentTricksterRoom == 2)
                    {
                        levelName = "Prison";
                    }
                    else if (Beneath.CurrentTricksterRoom == 3)
                    {
                        levelName = "PirateCove";
                    }
                    else
                    {
                        levelName = "Arena";
                    }
                }
                else
                {
                    levelName = "Beneath-" + Beneath.AreaTags[Beneath.CurrentArea];
                }
            }
            // Later checks override earlier ones, so when SuperhotMaterials.DoSuperhot is set the
            // key ends up as Superhot whatever the scene.
            if (levelName == "EndlessArena")
            {
                levelName = "Arena";
            }
            if (GameManager.IsArena)
            {
                if (Arena.CurrentChallengeIndex == 2)
                    levelName = "ArenaNight";
            }
            if (SuperhotMaterials.DoSuperhot)
            {
                levelName = "Superhot";
            }

            int postProfilesNewListLength = postProfilesNew.Length;
            if (postProfilesNew != null)
            {
                postProfilesNewListLength = postProfilesNew.Length;
                // Matching is by suffix and the first hit wins, so array order matters. A key of
                // "Arena" also matches any profile name ending in "EndlessArena".
                for (int i = 0; i < postProfilesNewListLength; i++)
                {
                    if (postProfilesNew[i].name.EndsWith(levelName))
                    {
                        levelPostProfileNew = postProfilesNew[i];
                        break;
                    }
                }
            }
            PostProcessVolume postVol = GetComponent<PostProcessVolume>();
            // Checking Application.isPlaying stops edit-mode runs from changing the volume's
            // profile reference.
            if (postVol && Application.isPlaying)
            {
                postVol.sharedProfile = levelPostProfileNew;
            }
            yield break;
        }
    }
}
