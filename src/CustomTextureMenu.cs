/*
 * Runs a texture-pack editor screen. The player fills five head slots and five body slots with
 * image files from a local custom-textures folder, previews them on a spinning character, and
 * uploads the set as a pack through a Steam Workshop wrapper. Load opens a list built by
 * FindAllLocalTextures. LoadHeadTextures or LoadBodyTexture then fills the slot that Load
 * remembered in selectedHead or selectedBody. Uploading first runs PrepareTexturePackForUpload,
 * which renders a preview, copies the slots into the pack and saves it; the result arrives later
 * in UploadTexturePackResult. Static message helpers use the single Instance, and LateUpdate fades
 * those messages.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;
using System.IO;
using System;
using UnityEngine.UI;
using Beebyte.Obfuscator;

/// <summary>
/// Singleton set in Awake and cleared in OnDestroy. The static message helpers reach the screen
/// through Instance, so they must only be called while the screen exists.
/// </summary>
public class CustomTextureMenu : MonoBehaviour
{
    public static CustomTextureMenu Instance;

    /// <summary>
    /// File names, with extension and without directory, of body images in the folder that are not
    /// already in a slot. The list is sorted at the end of FindAllLocalTextures, and
    /// LoadBodyTexture indexes into it.
    /// </summary>
    private List<string> validBodyTextures = new List<string>();
    /// <summary>
    /// Prefixes of complete head sets that are not currently in a slot. LoadHeadTextures indexes
    /// into this list, so its order must stay the same as the list handed to the load UI.
    /// </summary>
    private List<string> validHeadTextureNames = new List<string>();
    /// <summary>
    /// Every head prefix seen in the last scan, keyed by the prefix as written in the file name.
    /// Incomplete sets are removed at the end of the scan.
    /// </summary>
    private Dictionary<string, TextureCollection> validHeadTextures = new Dictionary<string, TextureCollection>();

    /// <summary>
    /// Five head slots; a null entry means the slot is empty.
    /// </summary>
    private TextureCollection[] loadedHeads = new TextureCollection[5];
    /// <summary>
    /// Five body slots. loadedBodiesNames[i] holds the file name of loadedBodies[i] only once that
    /// texture has passed its size checks.
    /// </summary>
    private Texture2D[] loadedBodies = new Texture2D[5];
    private string[] loadedBodiesNames = new string[5];

    /// <summary>
    /// Slot shown on the large preview character, or -1 for none. A head value of -1 also stops the
    /// face cycling in Update.
    /// </summary>
    private int selectedHeadDisplayed = -1;
    private int selectedBodyDisplayed = -1;

    public UGCTexturePack texturePack;

    /// <summary>
    /// UI slot buttons. Awake assumes each array has at least five entries and gives each one its
    /// slot index and whether it is a head.
    /// </summary>
    public MenuElementTextureItem[] heads;
    public MenuElementTextureItem[] bodies;

    public InputField packName;

    public GameObject menuOverlay;

    public GameObject uploadOverlayPanel;
    public GameObject loadOverlayPanel;
    public GameObject uploadedOverlayPanel;
    public GameObject uploadedFailedOverlayPanel;
    public GameObject uploadingOverlayPanel;
    public GameObject updateOverlayPanel;

    public JALVIRIOButton uploadButton;

    public CustomTextureLoadUI loadUI;


    /// <summary>
    /// Written to the textures folder as PNG files by ButtonAddExamples, each under its own texture
    /// name.
    /// </summary>
    public Texture2D[] exampleTextures;

    /// <summary>
    /// Slot chosen in Load when it opened the file list. LoadHeadTextures and LoadBodyTexture write
    /// the picked file into this slot.
    /// </summary>
    private int selectedHead;
    private int selectedBody;

    /// <summary>
    /// Materials for the large preview character. They are built in Awake and destroyed in
    /// OnDestroy.
    /// </summary>
    private Material bodyMaterial;
    private Material headMaterial;
    public Shader bodyShader;
    public Shader headShader;
    public CrowdMember crowdMember;

    private GameObject previewGuyOb;

    public Canvas canvas;

    /// <summary>
    /// One extra character and material pair per slot. These characters are only switched on while
    /// CreatePreviewTexture renders the pack preview.
    /// </summary>
    private GameObject[] previewGuysObs = new GameObject[5];
    private Material[] previewBodyMaterials = new Material[5];
    private Material[] previewHeadMaterials = new Material[5];

    public CrowdMember[] previewGuys;
    public Transform spinTransform;
    /// <summary>
    /// Degrees per second added to the spin slider while auto spin is on. At 60 frames per second
    /// that is about 0.42 degrees a frame.
    /// </summary>
    private float spinSpeed = 25.0f;
    
    public Toggle autoSpin;
    public Slider spinSlider;
    public Text faceTypeLabel;
    /// <summary>
    /// Seconds left before the next face is shown. With FaceChangeFrequency at 1.6, all five faces
    /// show over 8 seconds.
    /// </summary>
    private float faceCycleTimer;
    private int faceTypeDisplayed;
    const float FaceChangeFrequency = 1.6f;

    /// <summary>
    /// True only around Update's own write to spinSlider.value, so SliderChanged can tell that
    /// write apart from the player dragging the slider.
    /// </summary>
    private bool autoUpdatingSlider = false;


    /// <summary>
    /// Logs the message, shows it as the error line and returns returnThis unchanged. This lets a
    /// bool method report and fail in one statement, as TextureCollection.Load does with return
    /// DisplayError(..., false).
    /// </summary>
    public static bool DisplayError(string message, bool returnThis)
    {
        Debug.Log("DisplayError: " + message);
        ErrorText(message);
        return returnThis;
    }
    /// <summary>
    /// Same as DisplayError but for the warning line, which UpdateInfoTexts ranks below an error.
    /// </summary>
    public static bool DisplayWarning(string message, bool returnThis)
    {
        Debug.Log("DisplayWarning: " + message);
        WarningText(message);
        return returnThis;
    }
    
    private const string EmptyString = "";
    /// <summary>
    /// Alpha lost per second. Starting from 1, a message fades out in about 3.3 seconds (1 / 0.3).
    /// </summary>
    private const float WarningTextFadeSpeed = 0.3f;
    private const float ErrorTextFadeSpeed   = 0.3f;

    /// <summary>
    /// Frame on which InfoText was last called. The info line shows only on that same frame, so a
    /// caller must call InfoText every frame to keep it visible.
    /// </summary>
    private int infoTextFrame = -1;
    public static void InfoText(string text)
    {
        Instance.infoTextFrame = Time.frameCount;
        Instance.infoText.text = text;
    }
    /// <summary>
    /// Resetting alpha to 1 restarts the fade, so repeating a message keeps it fully visible for
    /// another 3.3 seconds.
    /// </summary>
    public static void WarningText(string text)
    {
        Instance.warningText.text = text;
        Instance.warningTextColour.a = 1.0f;
    }
    public static void ErrorText(string text)
    {
        Instance.errorText.text = text;
        Instance.errorTextColour.a = 1.0f;
    }

    public Text infoText;
    public Text warningText;
    public Text errorText;
    /// <summary>
    /// Working copies of the text colours. Only their alpha changes, and UpdateInfoTexts writes
    /// them back to the Text components each frame.
    /// </summary>
    private Color warningTextColour;
    private Color errorTextColour;


    /// <summary>
    /// Sets the screen up before any Update runs: registers the singleton, builds every material
    /// from the shaders, hands the materials to the preview characters, and hides the warning and
    /// error lines.
    /// </summary>
    public void Awake()
    {
        // Starts the fade value at 1 and sets its target to 0.
        FadeScreen.SnapToValue(1.0f);
        FadeScreen.CrossFadeTarget = 0.0f;
        Instance = this;
        menuOverlay.SetActive(false);

        texturePack = new UGCTexturePack();

        // Runs on each typed character. PackNameValidate turns a disallowed character into '\0',
        // which Unity's InputField treats as dropping the character.
        packName.onValidateInput += delegate (string input, int charIndex, char addedChar)
        {
            return PackNameValidate(addedChar);
        };
        // Normalises the starting field text. texturePack must already exist here, because
        // PackNameChanged writes the name into it.
        PackNameChanged();

        for (int i = 0; i < 5; i++)
        {
            heads[i].index = i;
            heads[i].isHead = true;
            bodies[i].index = i;
            bodies[i].isHead = false;
        }

        // Low gloss and a black specular colour are used for every body material, both here and
        // for the per-slot preview materials below.
        bodyMaterial = new Material(bodyShader);
        bodyMaterial.SetFloat("_Glossiness", 0.05f);
        bodyMaterial.SetColor("_SpecColor", Color.black);

        headMaterial = new Material(headShader);



        for (int i = 0; i < 5; i++)
        {
            previewBodyMaterials[i] = new Material(bodyShader);
            previewBodyMaterials[i].SetFloat("_Glossiness", 0.05f);
            previewBodyMaterials[i].SetColor("_SpecColor", Color.black);

            previewHeadMaterials[i] = new Material(headShader);

            previewGuys[i].Setup(previewBodyMaterials[i], previewHeadMaterials[i], false);

            previewGuysObs[i] = previewGuys[i].gameObject;

        }

        previewGuyOb = crowdMember.gameObject;
        // The last argument is true only for the large preview character; the five slot characters
        // get false.
        crowdMember.Setup(bodyMaterial, headMaterial, true);

        faceTypeLabel.text = "";

        warningTextColour = warningText.color;
        errorTextColour = errorText.color;

        // Zero alpha hides both lines until WarningText or ErrorText sets their alpha back to 1.
        warningTextColour.a = 0.0f;
        errorTextColour.a = 0.0f;
    }
    /// <summary>
    /// Destroys every material created in Awake and unloads the pack. The if checks use
    /// UnityEngine.Object's bool conversion, which is false for both null and already destroyed
    /// objects.
    /// </summary>
    public void OnDestroy()
    {
        if (bodyMaterial)
        {
            DestroyImmediate(bodyMaterial);
        }
        if (headMaterial)
        {
            DestroyImmediate(headMaterial);
        }

        for (int i = 0; i < 5; i++)
        {
            if (previewBodyMaterials[i])
            {
                DestroyImmediate(previewBodyMaterials[i]);
            }
            if (previewHeadMaterials[i])
            {
                DestroyImmediate(previewHeadMaterials[i]);
            }
        }

        if (texturePack != null)
        {
            texturePack.Unload();
            texturePack = null;
        }

        // Clears the singleton so the static helpers can no longer reach a destroyed screen.
        Instance = null;
    }


    public void Update()
    {
        // Face cycling runs only while a head is displayed. Every 1.6 seconds it steps
        // faceTypeDisplayed through 0 to 4 and puts that face in the head material's detail slot.
        if (selectedHeadDisplayed >= 0)
        {
            faceCycleTimer -= Time.deltaTime;
            if (faceCycleTimer <= 0.0f)
            {
                // Adding instead of assigning keeps the leftover time, so one long frame does not
                // shift the rest of the cycle.
                faceCycleTimer += FaceChangeFrequency;
                // Wraps from 4 back to 0, matching the five faces GetFaceOfType knows: 1 angry, 2
                // blink, 3 dead, 4 wince, anything else normal.
                faceTypeDisplayed = (faceTypeDisplayed + 1) % 5;

                string faceTypeName;
                headMaterial.SetTexture("_DetailAlbedoMap", loadedHeads[selectedHeadDisplayed].GetFaceOfType(faceTypeDisplayed, out faceTypeName));
                faceTypeLabel.text = faceTypeName;
            }
        }
        if (autoSpin.isOn)
        {
            var sliderVal = spinSlider.value;

            // Keeps the value between 0 and 360; for example, 359.8 plus 0.42 becomes 0.22.
            sliderVal = (sliderVal + spinSpeed * Time.deltaTime) % 360;
            autoUpdatingSlider = true;
            spinSlider.value = sliderVal;
            autoUpdatingSlider = false;
        }
        // Reads the slider every frame, whether auto spin or the player moved it. A slider value
        // of 0 gives a yaw of 240, and 90 gives 150.
        spinTransform.rotation = Quaternion.Euler(0, 240f - spinSlider.value, 0);

        // Upload is enabled while either the head or the body preview index is set.
        uploadButton.interactable = selectedHeadDisplayed >= 0 || selectedBodyDisplayed >= 0; 
    }

    /// <summary>
    /// Runs after every Update in the frame, so InfoText calls made during Update land on the frame
    /// that UpdateInfoTexts checks.
    /// </summary>
    void LateUpdate()
    {
        UpdateInfoTexts();
    }
    /// <summary>
    /// Shows at most one line at a time: an error wins over a warning, and a warning wins over
    /// info.
    /// </summary>
    void UpdateInfoTexts()
    {
        if (errorText.text != EmptyString)
        {
            errorTextColour.a -= Time.deltaTime * ErrorTextFadeSpeed;

            infoText.enabled = false;
            warningText.enabled = false;
            errorText.enabled = true;

            // A pending warning keeps fading while hidden behind the error, so it may be gone by
            // the time the error clears.
            if (warningText.text != EmptyString)
            {
                warningTextColour.a -= Time.deltaTime * WarningTextFadeSpeed;
            }

            // At zero alpha the text is emptied. That empty text is what lets the next priority
            // level show on later frames.
            if (errorTextColour.a <= 0.0f)
            {
                errorTextColour.a = 0.0f;
                errorText.text = "";
            }

            errorText.color = errorTextColour;
        }
        else if (warningText.text != EmptyString)
        {
            warningTextColour.a -= Time.deltaTime * WarningTextFadeSpeed;

            infoText.enabled = false;
            warningText.enabled = true;
            errorText.enabled = false;

            if (warningTextColour.a <= 0.0f)
            {
                warningTextColour.a = 0.0f;
                warningText.text = "";
            }

            warningText.color = warningTextColour;
        }
        else
        {
            // Info shows only on the exact frame InfoText was called; on every other frame all
            // three lines are hidden.
            if (infoTextFrame == Time.frameCount)
            {
                infoText.enabled = true;
                warningText.enabled = false;
                errorText.enabled = false;
            }
            else
            {
                infoText.enabled = false;
                warningText.enabled = false;
                errorText.enabled = false;
            }
        }
    }

    /// <summary>
    /// Hooked to the slider's change event. A player drag turns auto spin off, while Update's own
    /// writes are ignored through autoUpdatingSlider.
    /// </summary>
    [SkipRename]
    public void SliderChanged()
    {
        if (!autoUpdatingSlider)
        {
            autoSpin.isOn = false;
        }
    }

    /// <summary>
    /// Rescans the custom-textures folder and rebuilds the three lists. As a side effect it unloads
    /// any slot whose files no longer form a valid set, so a slot can empty out just as the load
    /// list opens.
    /// </summary>
    public void FindAllLocalTextures()
    {
        validBodyTextures.Clear();
        validHeadTextures.Clear();
        validHeadTextureNames.Clear();

        // Searches only the top folder for PNG and JPG files with either case of extension.
        // StripPaths leaves bare file names, which the suffix checks and later path joins expect.
        string[] files = SaveManager.GetAllFilesOfType(SaveManager.LocalCustomTexturesDirectory(), "*.png|*.PNG|*.jpg|*.JPG", false);

        files = SaveManager.StripPaths(files);

        int len = files.Length;

        //add all valid body and head textures
        for (int i = 0; i < len; i++)
        {
            string name = files[i];
            string nameLower = name.ToLower();

            // The example files written by ButtonAddExamples are skipped, so they never appear in
            // the pick lists.
            if (nameLower == "exampletex_body.png" ||
                nameLower == "exampletex_head.png" ||
                nameLower == "exampletex_normal.png" ||
                nameLower == "exampletex_angry.png" ||
                nameLower == "exampletex_dead.png" ||
                nameLower == "exampletex_blink.png" ||
                nameLower == "exampletex_wince.png" ||
                nameLower == "exampletex_body.jpg" ||
                nameLower == "exampletex_head.jpg" ||
                nameLower == "exampletex_normal.jpg" ||
                nameLower == "exampletex_angry.jpg" ||
                nameLower == "exampletex_dead.jpg" ||
                nameLower == "exampletex_blink.jpg" ||
                nameLower == "exampletex_wince.jpg")
            {
                continue;
            }

            // Suffix checks use the lowercased name, so MafiaBoss_Body.PNG counts, but the stored
            // name keeps its original case so the file can be read back.
            if (nameLower.EndsWith("_body.png") || nameLower.EndsWith("_body.jpg"))
            {
                validBodyTextures.Add(name);
            }
            else if (nameLower.EndsWith("_head.png") || nameLower.EndsWith("_head.jpg"))
            {
                // Strips the 9-character suffix '_head.png' or '_head.jpg': 'Boss_Head.png' (13
                // characters) gives the prefix 'Boss'. Each branch below cuts its own suffix
                // length: 11 for normal, 10 for angry, blink and wince, 9 for dead.
                string base_name = name.Substring(0, name.Length - 9);

                // Gets or creates the collection, so each face file found only marks its flag on
                // the shared prefix entry.
                TextureCollection col = GetHeadTexCollection(base_name);
                col.hasHead = true;
            }
            else if (nameLower.EndsWith("_normal.png") || nameLower.EndsWith("_normal.jpg"))
            {
                string base_name = name.Substring(0, name.Length - 11);

                TextureCollection col = GetHeadTexCollection(base_name);
                col.hasNormal = true;
            }
            else if (nameLower.EndsWith("_angry.png") || nameLower.EndsWith("_angry.jpg"))
            {
                string base_name = name.Substring(0, name.Length - 10);

                TextureCollection col = GetHeadTexCollection(base_name);
                col.hasAngry = true;
            }
            else if (nameLower.EndsWith("_dead.png") || nameLower.EndsWith("_dead.jpg"))
            {
                string base_name = name.Substring(0, name.Length - 9);

                TextureCollection col = GetHeadTexCollection(base_name);
                col.hasDead = true;
            }
            else if (nameLower.EndsWith("_blink.png") || nameLower.EndsWith("_blink.jpg"))
            {
                string base_name = name.Substring(0, name.Length - 10);

                TextureCollection col = GetHeadTexCollection(base_name);
                col.hasBlink = true;
            }
            else if (nameLower.EndsWith("_wince.png") || nameLower.EndsWith("_wince.jpg"))
            {
                string base_name = name.Substring(0, name.Length - 10);

                TextureCollection col = GetHeadTexCollection(base_name);
                col.hasWince = true;
            }
        }

        //remove head collections that are not valid
        List<string> invalidHeadCollectionNames = new List<string>();

        // Invalid names are collected first and removed after the loop, because a Dictionary
        // cannot be changed while it is being enumerated.
        using (var enumerator = validHeadTextures.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                TextureCollection tex = enumerator.Current.Value;

                if (!tex.HasAll())
                {
                    invalidHeadCollectionNames.Add(tex.name);
                }
                else
                {
                    // A complete set that is already in a slot is left out of the pick list, so
                    // one set cannot fill two slots.
                    int index;
                    bool using_head_tex = UsingHeadTexture(tex.name, out index);

                    if (!using_head_tex)
                    {
                        validHeadTextureNames.Add(tex.name);
                    }
                }
            }
        }

        len = invalidHeadCollectionNames.Count;
        for (int i = 0; i < len; i++)
        {
            int index;
            bool using_head_tex = UsingHeadTexture(invalidHeadCollectionNames[i], out index);

            // A loaded set whose files went missing is unloaded. This also empties its slot and
            // may move the preview to another slot.
            if (using_head_tex)
            {
                Unload(index, true);
            }
            
            validHeadTextures.Remove(invalidHeadCollectionNames[i]);
        }

        // For each loaded body: if its file is still present, it is dropped from the pick list, as
        // with heads; otherwise the slot is unloaded.
        for(int i = 0; i < loadedBodies.Length;i++)
        {
            if (loadedBodies[i] != null)
            {
                bool found = false;
                for(int j = 0; j < validBodyTextures.Count;j++)
                {
                    if (validBodyTextures[j] == loadedBodiesNames[i])
                    {
                        found = true;
                        validBodyTextures.RemoveAt(j);
                        j--;
                        break;
                    }
                }

                if (!found)
                {
                    Unload(i, false);
                }
            }
        }

        // Only bodies are sorted; head names stay in dictionary enumeration order.
        validBodyTextures.Sort();
    }
    /// <summary>
    /// Linear search over the five head slots by collection name. index is -1 when no slot matches.
    /// </summary>
    public bool UsingHeadTexture(string name, out int index)
    {
        for (int i = 0; i < loadedHeads.Length; i++)
        {
            if (loadedHeads[i] != null && loadedHeads[i].name == name)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }
    /// <summary>
    /// Same search for bodies, matching the stored file name, which is set only after a body has
    /// passed its size checks.
    /// </summary>
    public bool UsingBodyTexture(string name, out int index)
    {
        for (int i = 0; i < loadedBodies.Length; i++)
        {
            if (loadedBodies[i] != null && loadedBodiesNames[i] == name)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    /// <summary>
    /// Returns the collection for a prefix, creating and storing an empty one the first time the
    /// prefix is seen. Keys are case-sensitive, so 'Boss' and 'boss' are separate sets.
    /// </summary>
    public TextureCollection GetHeadTexCollection(string prefix)
    {
        TextureCollection found_col;
        if (!validHeadTextures.TryGetValue(prefix, out found_col))
        {
            found_col = new TextureCollection(prefix);
            validHeadTextures[prefix] = found_col;
        }

        return found_col;
    }

    /// <summary>
    /// Shows a slot on the large preview, or clears it when given -1. Face cycling restarts from
    /// the normal face with a full 1.6 second wait.
    /// </summary>
    private void DisplayHead(int index)
    {
        selectedHeadDisplayed = index;

        faceCycleTimer = FaceChangeFrequency;
        faceTypeDisplayed = 0;

        if (selectedHeadDisplayed == -1)
        {
            headMaterial.SetTexture("_MainTex", null);
            headMaterial.SetTexture("_DetailAlbedoMap", null);
            faceTypeLabel.text = "";
        }
        else
        {
            headMaterial.SetTexture("_MainTex", loadedHeads[selectedHeadDisplayed].head);
            headMaterial.SetTexture("_DetailAlbedoMap", loadedHeads[selectedHeadDisplayed].normal);
            faceTypeLabel.text = LocalisationManager.Translate("NORMAL");
        }
    }
    /// <summary>
    /// Puts the body of the given slot on the large preview, or clears the texture when given -1.
    /// </summary>
    private void DisplayBody(int index)
    {
        selectedBodyDisplayed = index;

        if (selectedBodyDisplayed == -1)
        {
            bodyMaterial.SetTexture("_MainTex", null);
        }
        else
        {
            bodyMaterial.SetTexture("_MainTex", loadedBodies[selectedBodyDisplayed]);
        }
    }

    /// <summary>
    /// index is a position in validHeadTextureNames, as passed to the load UI. The set goes into
    /// the slot stored in selectedHead by Load. The overlay closes whether or not the load worked.
    /// </summary>
    public void LoadHeadTextures(int index)
    {
        if (validHeadTextures[validHeadTextureNames[index]].Load())
        {
            loadedHeads[selectedHead] = validHeadTextures[validHeadTextureNames[index]];
            heads[selectedHead].SetTexture(loadedHeads[selectedHead].normal);
            DisplayHead(selectedHead);
        }
        else
        {
            // Load can stop partway with some textures already created, so those are destroyed
            // here.
            validHeadTextures[validHeadTextureNames[index]].Unload();
        }

        ButtonCloseMenuOverlay();
    }
    /// <summary>
    /// index is a position in validBodyTextures, and the body goes into selectedBody. Load only
    /// opens this list for an empty slot.
    /// </summary>
    public void LoadBodyTexture(int index)
    {
        string name = validBodyTextures[index];

        string path = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name);

        if (File.Exists(path))
        {
            // The name stays cleared until the checks pass, so UsingBodyTexture never matches a
            // half-loaded slot.
            loadedBodiesNames[selectedBody] = null;
            // LoadImage resizes this 2x2 placeholder to the image's real size.
            loadedBodies[selectedBody] = new Texture2D(2, 2);

            loadedBodies[selectedBody].name = name;

            // A decode failure, or a width or height outside 1024, 2048 and 4096 (each checked
            // separately), shows an error, destroys the texture and leaves the slot empty.
            if (loadedBodies[selectedBody].LoadImage(File.ReadAllBytes(path), false) == false)
            {
                DisplayError("Failed to load Body texture", false);
                Destroy(loadedBodies[selectedBody]);
                loadedBodies[selectedBody] = null;
            }
            else if (loadedBodies[selectedBody].width != 1024 && loadedBodies[selectedBody].width != 2048 && loadedBodies[selectedBody].width != 4096)
            {
                DisplayError("Body texture width should be 1024, 2048 or 4096", false);
                Destroy(loadedBodies[selectedBody]);
                loadedBodies[selectedBody] = null;
            }
            else if (loadedBodies[selectedBody].height != 1024 && loadedBodies[selectedBody].height != 2048 && loadedBodies[selectedBody].height != 4096)
            {
                DisplayError("Body texture height should be 1024, 2048 or 4096", false);
                Destroy(loadedBodies[selectedBody]);
                loadedBodies[selectedBody] = null;
            }
            else
            {
                // Any texture with a side of 4096 is rescaled to 2048x2048; for example, 4096x4096
                // becomes 2048x2048. The readme written by ButtonAddExamples describes this
                // downscale.
                if (loadedBodies[selectedBody].width == 4096 || loadedBodies[selectedBody].height == 4096)
                {
                    TextureScale.Bilinear(loadedBodies[selectedBody], 2048, 2048);
                }

                bodies[selectedBody].SetTexture(loadedBodies[selectedBody]);
                loadedBodiesNames[selectedBody] = name;
                DisplayBody(selectedBody);
            }
        }
        else
        {
            DisplayError("Could not find body texture: " + name, false);
        }

        // Closes the overlay whether or not the load worked, so any error shows on the main
        // screen.
        ButtonCloseMenuOverlay();
    }

    /// <summary>
    /// Reloads a filled body slot from disk by its file name and returns whether the new texture
    /// passed. Unlike LoadBodyTexture it does not touch the preview; ButtonReloadTextures does
    /// that.
    /// </summary>
    public bool ReloadBodyTexture(int index)
    {
        bool validTexture = false;

        // Read before Unload, which destroys the texture and clears the slot's name.
        string name = loadedBodies[index].name;

        Unload(index, false);

        string path = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name);

        if (File.Exists(path))
        {
            loadedBodiesNames[index] = null;
            loadedBodies[index] = new Texture2D(2, 2);

            loadedBodies[index].name = name;

            if (loadedBodies[index].LoadImage(File.ReadAllBytes(path), false) == false)
            {
                DisplayError("Failed to load Body texture", false);
            }
            else if (loadedBodies[index].width != 1024 && loadedBodies[index].width != 2048 && loadedBodies[index].width != 4096)
            {
                DisplayError("Body texture width should be 1024, 2048 or 4096", false);
                Destroy(loadedBodies[index]);
                loadedBodies[index] = null;
            }
            else if (loadedBodies[index].height != 1024 && loadedBodies[index].height != 2048 && loadedBodies[index].height != 4096)
            {
                DisplayError("Body texture height should be 1024, 2048 or 4096", false);
                Destroy(loadedBodies[index]);
                loadedBodies[index] = null;
            }
            else
            {
                //scale down 4096x4096 body textures
                if (loadedBodies[index].width == 4096 || loadedBodies[index].height == 4096)
                {
                    TextureScale.Bilinear(loadedBodies[index], 2048, 2048);
                }

                bodies[index].SetTexture(loadedBodies[index]);
                loadedBodiesNames[index] = name;
                validTexture = true;
            }
        }
        else
        {
            DisplayError("Could not find body texture: " + name, false);
        }

        return validTexture;
    }

    /// <summary>
    /// Copies each filled slot into the pack's per-slot arrays. A head slot counts only if its head
    /// texture is set.
    /// </summary>
    private void SetTexturesInPack()
    {
        for (int i = 0; i < 5; i++)
        {
            if (loadedHeads[i] != null && loadedHeads[i].head != null)
            {
                texturePack.head[i] = loadedHeads[i].head;
                texturePack.normal[i] = loadedHeads[i].normal;
                texturePack.angry[i] = loadedHeads[i].angry;
                texturePack.dead[i] = loadedHeads[i].dead;
                texturePack.blink[i] = loadedHeads[i].blink;
                texturePack.wince[i] = loadedHeads[i].wince;
            }

            if (loadedBodies[i] != null)
            {
                texturePack.body[i] = loadedBodies[i];
            }
        }
    }

    /// <summary>
    /// The pack is saved and previewed before the upload starts, and the result arrives later in
    /// UploadTexturePackResult. If Steam is not initialised, the status becomes UploadFailed and no
    /// upload call is made.
    /// </summary>
    public void UploadTexturePack()
    {
        if (SteamManager.Initialized)
        {
            PrepareTexturePackForUpload();
            
            CurrentUploadStatus = UploadStatus.Uploading;
            
            JALVIRIOSteamUGC.UploadTexturePack(texturePack, CurrentTexturePackFile, GetCurrentPreviewImagePath(), UploadTexturePackResult);
        }
        else
        {
            CurrentUploadStatus = UploadStatus.UploadFailed;
        }
    }

    /// <summary>
    /// Order matters: the preview image is written to its temp file first, then the file path, name
    /// and slot textures are set, and only then is the pack saved.
    /// </summary>
    public void PrepareTexturePackForUpload()
    {
        CreatePreviewTexture();

        CurrentTexturePackFile = Path.Combine(SaveManager.LocalCreatedTexturePackSubDirectory(), "TexPack.tex");
        texturePack.file = CurrentTexturePackFile;

        texturePack.name = packName.text;

        SetTexturesInPack();

        texturePack.SaveToFile();
    }

    public void UpdateTexturePack(UInt64 fileId, bool setPreview, string changeInfo)
    {
    }

    /// <summary>
    /// Callback from the upload. On success it builds the Workshop link from the published file id,
    /// opens it and shows the success panel. On failure it shows the result code as an error and
    /// the failure panel.
    /// </summary>
    public void UploadTexturePackResult(JALVIRIOSteamUGC.UGCUploadData data, bool success)
    {
        if (success)
        {
            CurrentUploadStatus = UploadStatus.UploadSuccess;

            InfoText("Texture Pack Uploaded Successfully");
            LastWorkshopLink = steamStorePageLink + data.publishedFileId.ToString();
            GameManager.OpenURL(LastWorkshopLink);
            ShowUploadedPanel();

            //cache now we have uploaded this pack, so we don't need to upload it again
            CustomTextureManager.UploadedTexturePacks.Add(texturePack.md5Hash);
        }
        else
        {
            CurrentUploadStatus = UploadStatus.UploadFailed;
            ErrorText("Failed to upload texture pack: " + data.result.ToString());
            ShowUploadedFailedPanel();
        }
    }

    [SkipRename]
    public void ButtonOpenLastWorkshopLink()
    {
        if (LastWorkshopLink!=null && !string.IsNullOrEmpty(LastWorkshopLink))
        {
            GameManager.OpenURL(LastWorkshopLink);
        }
    }

    /// <summary>
    /// Renders the pack preview. It hides the large character, shows one slot character per filled
    /// slot with that slot's head, body or both, hides the canvas so no UI is captured, forces a
    /// camera render and grabs the screen. Everything is switched back afterwards.
    /// </summary>
    public void CreatePreviewTexture()
    {
        previewGuyOb.gameObject.SetActive(false);

        for (int i = 0; i < previewGuysObs.Length; i++)
        {
            bool hasHead = loadedHeads[i] != null;
            bool hasBody = loadedBodies[i] != null;

            // A slot with neither a head nor a body stays hidden.
            previewGuysObs[i].SetActive(hasHead || hasBody);

            if (hasHead)
            {
                previewHeadMaterials[i].SetTexture("_MainTex", loadedHeads[i].head);
                previewHeadMaterials[i].SetTexture("_DetailAlbedoMap", loadedHeads[i].normal);

                previewGuys[i].SetHeadVisiblity(true);
            }
            else
            {
                previewGuys[i].SetHeadVisiblity(false);
            }

            if (loadedBodies[i] != null)
            {
                
                previewBodyMaterials[i].SetTexture("_MainTex", loadedBodies[i]);

                previewGuys[i].SetBodyVisiblity(true);
            }
            else
            {
                previewGuys[i].SetBodyVisiblity(false);
            }
        }

        canvas.enabled = false;

        // Rendering here makes the screenshot show the visibility changes made above in the same
        // frame.
        Camera.main.Render();

        // The previous preview is destroyed before it is replaced, so repeated uploads do not pile
        // up old textures.
        if (texturePack.previewImage != null)
        {
            DestroyImmediate(texturePack.previewImage);
            texturePack.previewImage = null;
        }

        texturePack.previewImage = ScreenCapture.CaptureScreenshotAsTexture();

        // Scaled to 1280x720 whatever the screen size, then saved as a JPG at quality 90 to the
        // path the upload reads.
        TextureScale.Bilinear(texturePack.previewImage, 1280, 720);

        File.WriteAllBytes(GetCurrentPreviewImagePath(), texturePack.previewImage.EncodeToJPG(90));

        previewGuyOb.gameObject.SetActive(true);

        for (int i = 0; i < previewGuysObs.Length; i++)
        {
            previewGuysObs[i].SetActive(false);


        }

        canvas.enabled = true;
    }

    public string GetCurrentPreviewImagePath()
    {
        return SaveManager.LocalCreatedTexturePackPreviewTempFile();
    }

    public bool DoesCurrentPreviewImageExist()
    {
        bool exists = false;

        if (File.Exists(GetCurrentPreviewImagePath()))
        {
            exists = true;
        }

        return exists;
    }

    /// <summary>
    /// Allowed pack-name characters: ASCII letters, digits, space and the listed punctuation. Both
    /// the per-key filter and ChangePackName use this list.
    /// </summary>
    public const string validPackNameChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:";
    
    private char PackNameValidate(char charToValidate)
    {
        if (validPackNameChars.IndexOf(charToValidate) < 0)
        {
            charToValidate = '\0';
        }

        return charToValidate;
    }

    /// <summary>
    /// Accepts a non-empty name made only of allowed characters and stores it in the pack. With
    /// Steam running it also starts an asynchronous check for an existing pack with that name;
    /// without Steam the uniqueness stays at Checking.
    /// </summary>
    public bool ChangePackName(string newName)
    {
        bool changedName = true;

        //check it's a valid name first
        for (int i = 0; i < newName.Length; i++)
        {
            if (validPackNameChars.IndexOf(newName[i]) < 0)
            {
                changedName = false;
                break;
            }
        }

        // Checked after the loop, because the loop does nothing for an empty string.
        if (string.IsNullOrEmpty(newName))
        {
            changedName = false;
        }

        if (changedName)
        {
            texturePack.name = newName;
            CurrentNameUniqueness = NameCheckResult.Checking;

            if (SteamManager.Initialized)
            {
                JALVIRIOSteamUGC.IsTexturePackNameAvailable(newName, TexturePackCheckResult);
            }
        }

        return changedName;
    }

    /// <summary>
    /// Treats the name as unique only when the query found zero matching packs. It then refreshes
    /// the upload panel if that panel is open.
    /// </summary>
    public void TexturePackCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success)
    {
        CurrentNameUniqueness = (result.totalMatchingResults == 0) ? NameCheckResult.Unique : NameCheckResult.NotUnique;

        if (uploadOverlayPanel != null)
        {
            CustomTextureUploadUI panel = uploadOverlayPanel.GetComponent<CustomTextureUploadUI>();

            if (panel != null && panel.gameObject.activeInHierarchy)
            {
                panel.UpdateNameCheck();
            }
        }
    }

    /// <summary>
    /// Trims the field. If the result is invalid, the field reverts to the pack's current name, or
    /// to 'Unnamed Pack' when there is none yet.
    /// </summary>
    [SkipRename]
    public void PackNameChanged()
    {
        packName.text = packName.text.Trim();

        if (!ChangePackName(packName.text))
        {
            if (string.IsNullOrEmpty(texturePack.name))
            {
                texturePack.name = "Unnamed Pack";
            }

            packName.text = texturePack.name;
        }
    }

    [SkipRename]
    public void ButtonOpenFolder()
    {
        Application.OpenURL("file://" + SaveManager.LocalCustomTexturesDirectory());
    }

    /// <summary>
    /// Writes the example textures and a fresh _Readme.txt that describes the naming and size rules
    /// FindAllLocalTextures and the loaders enforce.
    /// </summary>
    [SkipRename]
    public void ButtonAddExamples()
    {
        for (int i = 0; i < exampleTextures.Length; i++)
        {
            var pngData = UnityEngine.ImageConversion.EncodeToPNG(exampleTextures[i]);

            File.WriteAllBytes(Path.Combine(SaveManager.LocalCustomTexturesDirectory(), exampleTextures[i].name + ".png"), pngData);
        }

        // Any existing readme is deleted first, then the writer creates it again.
        string readmePath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), "_Readme.txt");
        if (File.Exists(readmePath))
        {
            File.Delete(readmePath);
        }
        StreamWriter readmeFile = new StreamWriter(readmePath, false);
        readmeFile.WriteLine("Texture Requirements");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("Examples and Guides:");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("When creating your own custom textures, you should copy the example textures and use them as a guide.");
        readmeFile.WriteLine("The BodyGuide.png texture is also provided to assist with seeing what part of the texture relates to each part of the body.");
        readmeFile.WriteLine("You can copy this texture to your own body texture and view it inside Paint the Town Red to see which body parts are which colour.");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("Bodies:");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("In order for a body texture to be valid and loadable, it must be a 1024x1024, 2048x2048 or 4096x4096 PNG or JPG file and have the suffix '_Body.png' or  '_Body.jpg'");
        readmeFile.WriteLine("For example a valid texture name would be: MafiaBoss_Body.png");
        readmeFile.WriteLine("Note: If the body texture is 4096x4096 it will be downscaled to 2048x2048 when loaded into the game to prevent pack sizes being too large");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("Heads:");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("In order for a head to be valid and loadable, all head and face textures must exist and be named correctly.");
        readmeFile.WriteLine("A head requires textures with the same prefix and these suffixes: '_Head.png', '_Normal.png', '_Angry.png', '_Dead.png', '_Wince.png' and '_Blink.png'");
        readmeFile.WriteLine("JPGs are also supported with the suffixes also being valid: '_Head.jpg', '_Normal.jpg', '_Angry.jpg', '_Dead.jpg', '_Wince.jpg' and '_Blink.jpg'");
        readmeFile.WriteLine("They also need to have the correct resolutions. These are:");
        readmeFile.WriteLine("_Head.png = 1024x1024 or 2048x2048");
        readmeFile.WriteLine("_Normal.png = 1024x1024");
        readmeFile.WriteLine("_Angry.png = 1024x1024");
        readmeFile.WriteLine("_Dead.png = 1024x1024");
        readmeFile.WriteLine("_Wince.png = 1024x1024");
        readmeFile.WriteLine("_Blink.png = 1024x1024");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("For example a valid texture head could have the following textures:");
        readmeFile.WriteLine("TheTerminator_Head.png (with a resolution of 1024x1024 or 2048x2048)");
        readmeFile.WriteLine("TheTerminator_Normal.png (with a resolution of 1024x1024)");
        readmeFile.WriteLine("TheTerminator_Angry.png (with a resolution of 1024x1024)");
        readmeFile.WriteLine("TheTerminator_Dead.png (with a resolution of 1024x1024)");
        readmeFile.WriteLine("TheTerminator_Wince.png (with a resolution of 1024x1024)");
        readmeFile.WriteLine("TheTerminator_Blink.png (with a resolution of 1024x1024)");
        readmeFile.WriteLine("");
        readmeFile.WriteLine("You can include up to 5 different heads and 5 different bodies in a texture pack, but this is not required. At a minimum you only need 1 head or body.");
        readmeFile.AutoFlush = true;
        readmeFile.Close();
        readmeFile.Dispose();
    }

    /// <summary>
    /// Re-reads every filled slot from disk so edited files show up. A slot whose files no longer
    /// load is emptied, and the preview is refreshed only for the slot it was showing.
    /// </summary>
    [SkipRename]
    public void ButtonReloadTextures()
    {
        for (int i = 0; i < loadedHeads.Length; i++)
        {
            if (loadedHeads[i] != null)
            {
                // The same collection object is reused: its old textures are destroyed before Load
                // creates new ones.
                loadedHeads[i].Unload();

                if (loadedHeads[i].Load())
                {
                    heads[i].SetTexture(loadedHeads[i].normal);

                    if (selectedHeadDisplayed == i)
                    {
                        DisplayHead(i);
                    }
                }
                else
                {
                    Unload(i, true);
                }
            }
        }

        for (int i = 0; i < loadedBodies.Length; i++)
        {
            if (loadedBodies[i] != null)
            {
                bool displayAgainAfter = selectedBodyDisplayed == i;

                if (ReloadBodyTexture(i))
                {
                    bodies[i].SetTexture(loadedBodies[i]);

                    if (displayAgainAfter)
                    {
                        DisplayBody(i);
                    }
                }
                else
                {
                    Unload(i, false);
                }
            }
        }
    }

    /// <summary>
    /// Prepares the pack first, so the upload panel's Setup runs after the preview and pack file
    /// exist. Then it shows only the upload panel.
    /// </summary>
    [SkipRename]
    public void ButtonUpload()
    {
        PrepareTexturePackForUpload();

        uploadOverlayPanel.GetComponent<CustomTextureUploadUI>().Setup();

        menuOverlay.SetActive(true);

        uploadOverlayPanel.SetActive(true);
        loadOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Clicking a filled slot just previews it. Clicking an empty one rescans the folder, remembers
    /// the slot and opens the load list. The list passed to the UI is the same one the load methods
    /// later index into.
    /// </summary>
    public void Load(int index, bool head)
    {
        bool showLoadPanel = false;

        if (head)
        {
            if (loadedHeads[index] != null)
            {
                DisplayHead(index);
            }
            else
            {
                FindAllLocalTextures();

                selectedHead = index;
                loadUI.SetupLevelButtons(validHeadTextureNames, head);
                showLoadPanel = true;
            }
        }
        else
        {
            if (loadedBodies[index] != null)
            {
                DisplayBody(index);
            }
            else
            {
                FindAllLocalTextures();

                selectedBody = index;
                loadUI.SetupLevelButtons(validBodyTextures, head);
                showLoadPanel = true;
            }
        }

        // The overlay opens only when a list was built; previewing a filled slot leaves the
        // overlay as it is.
        if (showLoadPanel)
        {
            //SHOW GUI
            menuOverlay.SetActive(true);

            uploadOverlayPanel.SetActive(false);
            loadOverlayPanel.SetActive(true);
            uploadedOverlayPanel.SetActive(false);
            uploadedFailedOverlayPanel.SetActive(false);
            uploadingOverlayPanel.SetActive(false);
            updateOverlayPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Empties a slot and destroys its textures. If the preview was showing that slot, it moves to
    /// the lowest-numbered filled slot, or clears when none is left. Calling it on an empty slot
    /// does nothing.
    /// </summary>
    public void Unload(int index, bool head)
    {
        if (head)
        {
            if (loadedHeads[index] != null)
            {
                loadedHeads[index].Unload();

                loadedHeads[index] = null;
                heads[index].SetTexture(null);

                if (selectedHeadDisplayed == index)
                {
                    selectedHeadDisplayed = -1;

                    for (int i = 0; i < 5; i++)
                    {
                        if (loadedHeads[i] != null)
                        {
                            selectedHeadDisplayed = i;
                            break;
                        }
                    }
                    
                    DisplayHead(selectedHeadDisplayed);
                }
            }
        }
        else if(loadedBodies[index] != null)
        {
            if (loadedBodies[index])
            {
                DestroyImmediate(loadedBodies[index]);
            }

            loadedBodies[index] = null;
            loadedBodiesNames[index] = null;
            bodies[index].SetTexture(null);

            if (selectedBodyDisplayed == index)
            {
                selectedBodyDisplayed = -1;

                for (int i = 0; i < 5; i++)
                {
                    if (loadedBodies[i] != null)
                    {
                        selectedBodyDisplayed = i;
                        break;
                    }
                }

                DisplayBody(selectedBodyDisplayed);
            }

            
        }
    }

    [SkipRename]
    public void BackToMenu()
    {
        GameManager.LoadMenu(true, false);
    }

    /// <summary>
    /// Each Show method turns on the overlay with exactly one of its six panels active.
    /// </summary>
    [SkipRename]
    public void ShowUploadedPanel()
    {
        menuOverlay.SetActive(true);
        uploadOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(true);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
    }
    [SkipRename]
    public void ShowUploadedFailedPanel()
    {
        menuOverlay.SetActive(true);
        uploadOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(true);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
    }
    [SkipRename]
    public void ShowUploadingPanel()
    {
        menuOverlay.SetActive(true);
        uploadOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(true);
        updateOverlayPanel.SetActive(false);

        // Setup runs after the panel has been activated.
        uploadingOverlayPanel.GetComponent<CustomTextureUploadingUI>().Setup();
    }
    [SkipRename]
    public void ShowUpdatePanel()
    {
        menuOverlay.SetActive(true);
        uploadOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(true);
    }

    /// <summary>
    /// Hides the overlay and clears the current UI selection.
    /// </summary>
    [SkipRename]
    public void ButtonCloseMenuOverlay()
    {
        menuOverlay.SetActive(false);

        InputSystem.SelectUIObject(null);
    }

    //Static texture pack upload data

    public const string steamStorePageLink = "steam://url/CommunityFilePage/";

    /// <summary>
    /// Static upload state that can be read without the instance. CurrentTexturePackFile is set by
    /// PrepareTexturePackForUpload, and LastWorkshopLink by a successful upload.
    /// </summary>
    public static string CurrentTexturePackFile = "";
    public static string CurrentTexturePackSimpleName = "NewPack";
    public static string LastWorkshopLink = "";

    /// <summary>
    /// Set to Uploading when an upload starts, and to UploadSuccess or UploadFailed by the result
    /// or by a missing Steam session.
    /// </summary>
    public static UploadStatus CurrentUploadStatus = UploadStatus.NotUploading;
    /// <summary>
    /// Set to Checking by ChangePackName and resolved by TexturePackCheckResult.
    /// </summary>
    public static NameCheckResult CurrentNameUniqueness = NameCheckResult.Checking;

    public enum UploadStatus
    {
        NotUploading,
        Uploading,
        UploadFailed,
        UploadSuccess
    }
    public enum NameCheckResult
    {
        Checking,
        Unique,
        NotUnique
    }

    /// <summary>
    /// One head set identified by a file-name prefix. The has flags record which files the folder
    /// scan saw; the textures are created by Load and destroyed by Unload.
    /// </summary>
    public class TextureCollection
    {
        public string name;

        public bool hasHead;
        public bool hasNormal;
        public bool hasAngry;
        public bool hasBlink;
        public bool hasDead;
        public bool hasWince;

        public Texture2D head;
        public Texture2D normal;
        public Texture2D angry;
        public Texture2D blink;
        public Texture2D dead;
        public Texture2D wince;

        public TextureCollection(string name)
        {
            this.name = name;

            this.hasHead = false;
            this.hasNormal = false;
            this.hasAngry = false;
            this.hasBlink = false;
            this.hasDead = false;
            this.hasWince = false;
        }

        /// <summary>
        /// A set is offered for loading only when all six files were seen.
        /// </summary>
        public bool HasAll()
        {
            return hasHead && hasNormal && hasAngry && hasBlink && hasDead && hasWince;
        }

        /// <summary>
        /// Maps 1 to angry, 2 to blink, 3 to dead, 4 to wince, and any other value to normal.
        /// </summary>
        public Texture2D GetFaceOfType(int type)
        {
            if (type == 1)
            {
                return angry;
            }
            else if(type == 2)
            {
                return blink;
            }
            else if (type == 3)
            {
                return dead;
            }
            else if (type == 4)
            {
                return wince;
            }

            return normal;
        }
        /// <summary>
        /// Same mapping, also returning the translated face name shown under the preview.
        /// </summary>
        public Texture2D GetFaceOfType(int type, out string typeName)
        {
            if (type == 1)
            {
                typeName = LocalisationManager.Translate("ANGRY");
                return angry;
            }
            else if (type == 2)
            {
                typeName = LocalisationManager.Translate("BLINK");
                return blink;
            }
            else if (type == 3)
            {
                typeName = LocalisationManager.Translate("DEAD");
                return dead;
            }
            else if (type == 4)
            {
                typeName = LocalisationManager.Translate("WINCE");
                return wince;
            }

            typeName = LocalisationManager.Translate("NORMAL");
            return normal;
        }

        //true = valid, false=not
        public bool Load()
        {
            // Builds each path with fixed capitalised suffixes such as '_Head.png', then tries
            // four extensions in turn.
            string headPath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name + "_Head.png");
            string normalPath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name + "_Normal.png");
            string angryPath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name + "_Angry.png");
            string blinkPath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name + "_Blink.png");
            string deadPath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name + "_Dead.png");
            string wincePath = Path.Combine(SaveManager.LocalCustomTexturesDirectory(), name + "_Wince.png");

            // Each missing file moves on to the next extension: 'Boss_Head.png' becomes
            // 'Boss_Head.PNG', and the later passes turn that into '.jpg' and then '.JPG'. A file
            // found at one stage keeps its path, because the File.Exists guard skips it.
            if (!File.Exists(headPath))
            {
                headPath = headPath.Replace(".png", ".PNG");
            }
            if (!File.Exists(normalPath))
            {
                normalPath = normalPath.Replace(".png", ".PNG");
            }
            if (!File.Exists(angryPath))
            {
                angryPath = angryPath.Replace(".png", ".PNG");
            }
            if (!File.Exists(blinkPath))
            {
                blinkPath = blinkPath.Replace(".png", ".PNG");
            }
            if (!File.Exists(deadPath))
            {
                deadPath = deadPath.Replace(".png", ".PNG");
            }
            if (!File.Exists(wincePath))
            {
                wincePath = wincePath.Replace(".png", ".PNG");
            }

            if (!File.Exists(headPath))
            {
                headPath = headPath.Replace(".PNG", ".jpg");
            }
            if (!File.Exists(normalPath))
            {
                normalPath = normalPath.Replace(".PNG", ".jpg");
            }
            if (!File.Exists(angryPath))
            {
                angryPath = angryPath.Replace(".PNG", ".jpg");
            }
            if (!File.Exists(blinkPath))
            {
                blinkPath = blinkPath.Replace(".PNG", ".jpg");
            }
            if (!File.Exists(deadPath))
            {
                deadPath = deadPath.Replace(".PNG", ".jpg");
            }
            if (!File.Exists(wincePath))
            {
                wincePath = wincePath.Replace(".PNG", ".jpg");
            }

            if (!File.Exists(headPath))
            {
                headPath = headPath.Replace(".jpg", ".JPG");
            }
            if (!File.Exists(normalPath))
            {
                normalPath = normalPath.Replace(".jpg", ".JPG");
            }
            if (!File.Exists(angryPath))
            {
                angryPath = angryPath.Replace(".jpg", ".JPG");
            }
            if (!File.Exists(blinkPath))
            {
                blinkPath = blinkPath.Replace(".jpg", ".JPG");
            }
            if (!File.Exists(deadPath))
            {
                deadPath = deadPath.Replace(".jpg", ".JPG");
            }
            if (!File.Exists(wincePath))
            {
                wincePath = wincePath.Replace(".jpg", ".JPG");
            }

            // All six files must exist; otherwise control falls through to the final error.
            if (File.Exists(headPath))
                if (File.Exists(normalPath))
                    if (File.Exists(angryPath))
                        if (File.Exists(blinkPath))
                            if (File.Exists(deadPath))
                                if (File.Exists(wincePath))
                                {
                                    // Textures load in a fixed order, and the method returns false
                                    // at the first one that fails to decode or has the wrong size.
                                    // Textures loaded before it stay assigned, so callers run
                                    // Unload after a false result.
                                    head = new Texture2D(2, 2);
                                    // The head texture may be 1024 or 2048 on each side, checked
                                    // separately.
                                    if (head.LoadImage(File.ReadAllBytes(headPath), false) == false)
                                    {
                                        return DisplayError("Failed to load Head texture", false);
                                    }
                                    else if (head.width != 2048 && head.width != 1024)
                                    {
                                        return DisplayError("Head texture width should be 1024 or 2048", false);
                                    }
                                    else if (head.height != 2048 && head.height != 1024)
                                    {
                                        return DisplayError("Head texture height should be 1024 or 2048", false);
                                    }

                                    // Every face texture from here on must be exactly 1024x1024.
                                    normal = new Texture2D(2, 2);
                                    if (normal.LoadImage(File.ReadAllBytes(normalPath), false) == false)
                                    {
                                        return DisplayError("Failed to load Normal texture", false);
                                    }
                                    else if (normal.width != 1024)
                                    {
                                        return DisplayError("Normal texture width should be 1024", false);
                                    }
                                    else if (normal.height != 1024)
                                    {
                                        return DisplayError("Normal texture height should be 1024", false);
                                    }

                                    angry = new Texture2D(2, 2);
                                    if (angry.LoadImage(File.ReadAllBytes(angryPath), false) == false)
                                    {
                                        return DisplayError("Failed to load Angry texture", false);
                                    }
                                    else if (angry.width != 1024)
                                    {
                                        return DisplayError("Angry texture width should be 1024", false);
                                    }
                                    else if (angry.height != 1024)
                                    {
                                        return DisplayError("Angry texture height should be 1024", false);
                                    }

                                    blink = new Texture2D(2, 2);
                                    if (blink.LoadImage(File.ReadAllBytes(blinkPath), false) == false)
                                    {
                                        return DisplayError("Failed to load Blink texture", false);
                                    }
                                    else if (blink.width != 1024)
                                    {
                                        return DisplayError("Blink texture width should be 1024", false);
                                    }
                                    else if (blink.height != 1024)
                                    {
                                        return DisplayError("Blink texture height should be 1024", false);
                                    }

                                    dead = new Texture2D(2, 2);
                                    if (dead.LoadImage(File.ReadAllBytes(deadPath), false) == false)
                                    {
                                        return DisplayError("Failed to load Dead texture", false);
                                    }
                                    else if (dead.width != 1024)
                                    {
                                        return DisplayError("Dead texture width should be 1024", false);
                                    }
                                    else if (dead.height != 1024)
                                    {
                                        return DisplayError("Dead texture height should be 1024", false);
                                    }

                                    wince = new Texture2D(2, 2);
                                    if (wince.LoadImage(File.ReadAllBytes(wincePath), false) == false)
                                    {
                                        return DisplayError("Failed to load Wince texture", false);
                                    }
                                    else if (wince.width != 1024)
                                    {
                                        return DisplayError("Wince texture width should be 1024", false);
                                    }
                                    else if (wince.height != 1024)
                                    {
                                        return DisplayError("Wince texture height should be 1024", false);
                                    }

                                    return true;
                                }

            DisplayError("Could not find all head textures for prefix: " + this.name, false);
            return false;
        }
        /// <summary>
        /// Destroys each texture that exists. The bool checks skip fields that were never loaded or
        /// were already destroyed.
        /// </summary>
        public void Unload()
        {
            if (head)
            {
                DestroyImmediate(head);
            }
            if (normal)
            {
                DestroyImmediate(normal);
            }
            if (angry)
            {
                DestroyImmediate(angry);
            }
            if (blink)
            {
                DestroyImmediate(blink);
            }
            if (dead)
            {
                DestroyImmediate(dead);
            }
            if (wince)
            {
                DestroyImmediate(wince);
            }
        }
    }
}
