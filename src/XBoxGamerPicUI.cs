/*
 * Holds a gamer picture texture and sign-in state for a quit button. OnDestroy frees the texture
 * if one was created. SetTextsToSignIn marks the sign-in state, then blanks the stored gamertag
 * and, through SetTexts, every Text under the quit button.
 */
using UnityEngine;
using UnityEngine.UI;

public class XBoxGamerPicUI : MonoBehaviour
{
    public RawImage gamerpic;
    public JALVIRIOButtonXboxSign quitButton;

    private string currentGamertag;
    private bool loadedGamerpic;
    private int gamerpicUpdateCount;
    private Texture2D gamerpicTex = null;
    private bool textIsSignIn;

    private void Awake()
    {

    }

    private void OnDestroy()
    {
        if (this.gamerpicTex != null)
        {
            // A Texture2D is not released when the component goes away, so it is destroyed here
            // and the field cleared so it is not destroyed twice.
            DestroyImmediate(this.gamerpicTex);
            this.gamerpicTex = null;
        }
    }


    private void LateUpdate()
    {
    }

    private void SetTextsToSignIn()
    {
        this.textIsSignIn = true;
        SetTexts("", true);
        this.currentGamertag = "";
    }

    private void SetTexts(string term, bool translate)
    {
        if (this.quitButton)
        {
            Text[] texts = this.quitButton.GetComponentsInChildren<Text>();
            foreach (Text text in texts)
            {
                text.text = term;
            }
        }
    }
}
