using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Texture packs and music packs, through the menus' own code; uploads stay behind Steam's check.
public class CustomPackTests
{
    static readonly string[] Faces = { "Head", "Normal", "Angry", "Blink", "Dead", "Wince" };

    // A solid-colour image written as a PNG by the engine's own encoder.
    static void Png(string path, int size, byte shade)
    {
        var tex = new Texture2D(size, size);
        var px = new Color32[size * size];
        for (int i = 0; i < px.Length; i++)
            px[i] = new Color32(shade, (byte)(255 - shade), 40, 255);
        tex.SetPixels32(px);
        File.WriteAllBytes(path, tex.EncodeToPNG());
        Object.DestroyImmediate(tex);
    }

    // A tenth of a second of 8 kHz 16-bit mono silence.
    static void Wav(string path)
    {
        const int data = 1600;
        using var w = new BinaryWriter(File.Create(path));
        w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
        w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
    }

    static void Click(GameObject button) => button.GetComponent<JALVIRIOButton>().onClick.Invoke();

    static CustomTextureMenu OpenTextureMenu()
    {
        Game.ToMainMenu();
        Object.FindObjectOfType<FinalMenuMainMenu>().CustomTextures();
        Assert.True(Game.RunUntil(() => Game.Scene == "CustomTextureMenu" && CustomTextureMenu.Instance != null, 3000));
        EngineLoop.RunFrames(5);
        return CustomTextureMenu.Instance;
    }

    static CustomMusicMenu OpenMusicMenu()
    {
        Game.ToMainMenu();
        Object.FindObjectOfType<FinalMenuMainMenu>().CustomMusic();
        Assert.True(Game.RunUntil(() => Game.Scene == "CustomMusicMenu" && CustomMusicMenu.Instance != null, 3000));
        EngineLoop.RunFrames(5);
        return CustomMusicMenu.Instance;
    }

    // Images in the folder -> a head and a body in the pack -> TexPack.tex -> loaded back onto a character.
    [Fact]
    public void CustomPackTexturePackIsBuiltSavedAndWornByACharacter()
    {
        CustomTextureMenu menu = OpenTextureMenu();
        string dir = SaveManager.LocalCustomTexturesDirectory();
        foreach (string f in Directory.GetFiles(dir))
            File.Delete(f);
        for (int i = 0; i < Faces.Length; i++)
            Png(Path.Combine(dir, "Boss_" + Faces[i] + ".png"), 1024, (byte)(10 * i));
        Png(Path.Combine(dir, "Boss_Body.png"), 1024, 200);

        menu.heads[0].ButtonAdd();
        Click(menu.loadUI.buttons[0]);
        menu.bodies[0].ButtonAdd();
        Click(menu.loadUI.buttons[0]);
        menu.packName.text = "Boss Pack";
        menu.PackNameChanged();
        EngineLoop.RunFrames(2);
        Assert.True(menu.uploadButton.interactable);

        menu.ButtonUpload();
        Assert.False(menu.uploadOverlayPanel.GetComponent<CustomTextureUploadUI>().uploadButton.interactable);
        menu.UploadTexturePack();
        Assert.Equal(CustomTextureMenu.UploadStatus.UploadFailed, CustomTextureMenu.CurrentUploadStatus);
        string file = CustomTextureMenu.CurrentTexturePackFile;
        Assert.True(File.Exists(file));
        Assert.True(menu.DoesCurrentPreviewImageExist());

        // In a level, the pack goes onto the custom appearance materials the characters wear.
        GameManager.LoadLevel("Sandbox");
        Assert.True(Game.RunUntil(() => Game.Scene == "Sandbox" && EntityManager.Instance != null, 3000));
        LevelEditor.LoadTexturePack(0, new JALVIRIOSteamUGC.UGCInstalled { levelFile = file });
        try
        {
            Assert.Equal("Boss Pack", LevelEditor.texturePacks[0].name);
            var body = (Texture2D)EntityManager.customAppearancesBodyMaterials[0].GetTexture("_MainTex");
            var angry = (Texture2D)EntityManager.customAppearancesAngryMaterials[0].GetTexture("_DetailAlbedoMap");
            Assert.Equal(1024, body.width);
            Assert.Equal(200 / 255f, body.GetPixel(3, 3).r, 2);
            Assert.Equal(20 / 255f, angry.GetPixel(3, 3).r, 2);
            Assert.Null(LevelEditor.texturePacks[0].head[1]);
        }
        finally
        {
            LevelEditor.UnloadTexturePack(0);
            Game.ToMainMenu();
        }
    }

    // The folder rules: a head needs all six faces, a body must be 1024/2048/4096 wide; a wrong one is refused.
    [Fact]
    public void CustomPackTextureFolderOffersCompleteHeadsAndRefusesAWrongSizedBody()
    {
        CustomTextureMenu menu = OpenTextureMenu();
        string dir = SaveManager.LocalCustomTexturesDirectory();
        foreach (string f in Directory.GetFiles(dir))
            File.Delete(f);
        for (int i = 0; i < Faces.Length - 1; i++)
            Png(Path.Combine(dir, "NoWince_" + Faces[i] + ".png"), 1024, 50);
        Png(Path.Combine(dir, "Small_Body.png"), 512, 90);

        menu.heads[0].ButtonAdd();
        Assert.Empty(menu.loadUI.buttons);
        menu.bodies[0].ButtonAdd();
        Assert.Single(menu.loadUI.buttons);
        Click(menu.loadUI.buttons[0]);
        Assert.Equal("Body texture width should be 1024, 2048 or 4096", menu.errorText.text);
        Assert.False(menu.UsingBodyTexture("Small_Body.png", out _));
        EngineLoop.RunFrames(2);
        Assert.False(menu.uploadButton.interactable);
    }

    // A body file that is not an image is refused and leaves its slot empty: the slot's Add opens the picker again.
    [Fact]
    public void CustomPackTextureBodyThatIsNotAnImageLeavesItsSlotEmpty()
    {
        CustomTextureMenu menu = OpenTextureMenu();
        string dir = SaveManager.LocalCustomTexturesDirectory();
        foreach (string f in Directory.GetFiles(dir))
            File.Delete(f);
        File.WriteAllBytes(Path.Combine(dir, "Broken_Body.png"), new byte[] { 1, 2, 3, 4 });

        menu.bodies[0].ButtonAdd();
        Click(menu.loadUI.buttons[0]);
        Assert.Equal("Failed to load Body texture", menu.errorText.text);
        menu.bodies[0].ButtonAdd();
        Assert.True(menu.menuOverlay.activeSelf && menu.loadOverlayPanel.activeSelf);
        menu.ButtonCloseMenuOverlay();
        EngineLoop.RunFrames(2);
        Assert.False(menu.uploadButton.interactable);
    }

    // The .tex file: its hash covers the images only (a rename keeps it), and a damaged file is refused.
    [Fact]
    public void CustomPackTexFileHashIgnoresTheNameAndADamagedFileIsRefused()
    {
        var tex = new Texture2D(4, 4);
        var pack = new UGCTexturePack { name = "A" };
        pack.body[2] = tex;
        byte[] first = pack.SerializeToByteArray();
        string hash = pack.md5Hash;
        pack.name = "Another name";
        pack.SerializeToByteArray();
        Assert.Equal(hash, pack.md5Hash);

        var back = new UGCTexturePack();
        Assert.True(back.DeserialiseFromByteArray(first));
        Assert.Equal("A", back.name);
        Assert.NotNull(back.body[2]);
        Assert.Null(back.body[0]);

        byte[] raw = new byte[0];
        LZ4.decompressBuffer(first, ref raw, true, 0);
        BitConverter.GetBytes(uint.MaxValue).CopyTo(raw, 10 + 1 + 2);
        byte[] damaged = new byte[0];
        LZ4.compressBuffer(raw, ref damaged, 9, true);
        Assert.False(back.DeserialiseFromByteArray(damaged));
        Object.DestroyImmediate(tex);
        back.Unload();
    }

    // Tracks from the folder -> _manifest.dat pack -> loaded back -> the level's custom music plays it.
    [Fact]
    public void CustomPackMusicPackIsBuiltWithAManifestAndItsTracksPlay()
    {
        CustomMusicMenu menu = OpenMusicMenu();
        string dir = SaveManager.LocalCustomMusicsDirectory();
        foreach (string f in Directory.GetFiles(dir, "*.wav"))
            File.Delete(f);
        Wav(Path.Combine(dir, "Intro.wav"));
        Wav(Path.Combine(dir, "Fight.wav"));
        for (int i = 0; i < 2; i++)
        {
            menu.listElements[i].AddButton();
            Click(menu.loadUI.buttons[0]);
            EngineLoop.RunFrames(2);
        }
        menu.packName.text = "Loud";
        menu.PackNameChanged();
        EngineLoop.RunFrames(2);
        Assert.True(menu.uploadButton.interactable);

        menu.ButtonUpload();
        menu.UploadMusicPack();
        Assert.Equal(CustomMusicMenu.UploadStatus.UploadFailed, CustomMusicMenu.CurrentUploadStatus);
        string folder = CustomMusicMenu.CurrentMusicPackFolder;
        string manifest = Path.Combine(folder, UGCMusicPack.ManifestFilename);
        Assert.Equal(new[] { "1", "2", "Fight.wav", "Intro.wav" }, File.ReadAllLines(manifest)[1..]);

        // The pack installed as a Workshop item (its folder as Steam's download leaves it); leaving the menu drops its staging copy.
        string installed = Path.Combine(Game.DataPath, "MusicPack-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(installed);
        foreach (string f in Directory.GetFiles(folder))
            File.Copy(f, Path.Combine(installed, Path.GetFileName(f)));
        Game.ToMainMenu();
        Assert.False(Directory.Exists(folder));

        // A level test-played from the editor: the pack goes into its slot, and the level's own music streams index 101
        // (the pack's second track) as LevelEditorPlay.PlayMusic hands it on (the new level names no pack: with Steam
        // off the editor's pack picker offers none).
        Object.FindObjectOfType<FinalMenuMainMenu>().LevelEditor();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditor" && LevelEditor.Instance != null, 3000));
        LevelEditorUI.Instance.ButtonNewLevel();
        LevelEditorUI.Instance.ButtonDoPlay();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditorPlay" && LevelEditorPlay.Instance?.ugcLevel != null, 3000));
        EngineLoop.RunFrames(5);
        LevelEditor.LoadMusicPack(0, new JALVIRIOSteamUGC.UGCInstalled { folder = installed, levelFile = Path.Combine(installed, UGCMusicPack.ManifestFilename) });
        try
        {
            Assert.Equal("Intro", LevelEditor.CustomMusicNames[1]);
            LevelMusic levelMusic = Object.FindObjectOfType<LevelMusic>();
            levelMusic.PlayMusic(new LevelMusic.Music { clipFile = LevelEditor.CustomMusicFiles[101 - 100], loop = true }, false);
            Assert.Equal(Path.Combine(installed, "Intro.wav"), LevelMusic.CurrentLevelMusic.clipFile);
            Assert.True(levelMusic.musicSources[0].IsPlaying);
        }
        finally
        {
            LevelEditor.UnloadMusicPack(0);
            LevelEditor.AutoLoadFile = LevelEditor.AutoSetLevelSimpleName = null; // test play's hand-back to the editor
            LevelEditor.TestingLevel = false;
            Game.ToMainMenu();
        }
    }

    // The harmless mistakes: a track whose file is gone, and a manifest naming a 15th track.
    [Fact]
    public void CustomPackMusicRefusesAMissingFileAndAFifteenthTrack()
    {
        CustomMusicMenu menu = OpenMusicMenu();
        string dir = SaveManager.LocalCustomMusicsDirectory();
        foreach (string f in Directory.GetFiles(dir))
            File.Delete(f);
        Wav(Path.Combine(dir, "Gone.wav"));
        menu.listElements[0].AddButton();
        File.Delete(Path.Combine(dir, "Gone.wav"));
        Click(menu.loadUI.buttons[0]);
        EngineLoop.RunFrames(2);
        Assert.StartsWith("Failed to load file", menu.errorText.text);
        Assert.False(menu.uploadButton.interactable);

        string pack = Path.Combine(Game.DataPath, "pack15");
        Directory.CreateDirectory(pack);
        var lines = new string[3 + 15];
        lines[0] = "//"; lines[1] = "1"; lines[2] = "15";
        for (int i = 0; i < 15; i++)
            lines[3 + i] = "t" + i + ".wav";
        File.WriteAllLines(Path.Combine(pack, UGCMusicPack.ManifestFilename), lines);
        var music = new UGCMusicPack { directory = pack, manifestFile = Path.Combine(pack, UGCMusicPack.ManifestFilename) };
        music.LoadFromFile();
        Assert.Equal(0, music.numFiles);
        Assert.Null(music.files);

        lines[2] = "14";
        File.WriteAllLines(music.manifestFile, lines[..^1]);
        music.LoadFromFile();
        Assert.Equal(14, music.files.Length);
        string[] reversed = (string[])music.files.Clone();
        Array.Reverse(reversed);
        Assert.NotEqual(CustomMusicManager.PackageHash(music.files), CustomMusicManager.PackageHash(reversed));
    }
}
