using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelEditorJobTests
{
    static LevelEditor OpenEditor()
    {
        Game.ToMainMenu();
        UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>().LevelEditor();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditor" && LevelEditor.Instance != null, 3000));
        // A level handed back from an earlier test-play may be open: start from the New button.
        LevelEditorUI.Instance.ButtonNewLevel();
        EngineLoop.RunFrames(5);
        return LevelEditor.Instance;
    }

    static string SaveNewLevel(LevelEditor editor)
    {
        editor.AddRoom(new Vector3(20f, 0f, 0f), new Vector3(30f, 0f, 12f), 6f);
        editor.AddPlatform(new Vector3(-5f, 0f, 0f), new Vector3(-1f, 0f, 4f), 1f);
        Assert.True(editor.AddStairs(new Vector3(0f, 0f, 10f)));
        EngineLoop.RunFrames(3);
        editor.SaveLevel("EditorJob" + Guid.NewGuid().ToString("N").Substring(0, 8));
        return LevelEditor.CurrentLevelFile;
    }

    // Menu -> editor, place a room, platform and stairs, save the .lev, read it back equal from the load list, test-play it.
    [Fact]
    public void EditorPlacesSavesLoadsAndTestPlaysALevel()
    {
        LevelEditor editor = OpenEditor();
        string file = SaveNewLevel(editor);
        Assert.True(File.Exists(file));
        Assert.True(editor.IsLevelSavedAsCurrent());
        Assert.Equal(2, editor.ugcLevel.roomStates.Count);
        string hash = editor.ugcLevel.md5Hash;
        byte[] saved = editor.ugcLevel.SerializeToByteArray();

        editor.CreateNewLevel();
        LevelEditorUI.Instance.ButtonLoad();
        Assert.True(LevelEditorUI.Instance.loadOverlayPanel.activeInHierarchy);
        GameObject entry = LevelEditorUI.Instance.loadUI.buttons[Array.IndexOf(LevelEditor.CreatedLevelFiles, file)];
        Assert.True(entry.activeInHierarchy);
        entry.GetComponent<JALVIRIOButton>().onClick.Invoke();
        Assert.Equal(file, LevelEditor.CurrentLevelFile);
        Assert.Equal(hash, editor.ugcLevel.md5Hash);
        Assert.Equal(saved, editor.ugcLevel.SerializeToByteArray());

        LevelEditorUI.Instance.ButtonDoPlay();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditorPlay" && LevelEditorPlay.Instance?.ugcLevel != null, 3000));
        Assert.True(LevelEditor.TestingLevel);
        Assert.Equal(hash, LevelEditorPlay.Instance.ugcLevel.md5Hash);
        Assert.True(Game.RunUntil(() => LevelEditorPlay.StartedPlaying, 3000));
        LevelEditor.AutoLoadFile = LevelEditor.AutoSetLevelSimpleName = null; // test play's hand-back to the editor
        LevelEditor.TestingLevel = false;
    }

    // A room's wall height typed with a decimal comma, "2,5", is applied as 2.5.
    [Fact]
    public void RoomWallHeightTypedWithADecimalCommaIsApplied()
    {
        LevelEditor editor = OpenEditor();
        editor.AddRoom(new Vector3(20f, 0f, 0f), new Vector3(30f, 0f, 12f), 6f);
        EngineLoop.RunFrames(3);
        editor.selectedRoom = editor.rooms[editor.rooms.Count - 1]; // what a click on the room does
        editor.selectedRoom.Selected = true;
        LevelEditorUI.Instance.UpdateRoomProperties();
        LevelEditorUI.Instance.roomProperties.wallHeight.text = "2,5";
        LevelEditorUI.Instance.RoomPropertiesChanged();
        Assert.Equal(2.5f, editor.selectedRoom.roomState.roomInfo.wallHeight);
    }

    // The upload panel's readiness rules; with all met the upload goes to Steam's check and fails there.
    [Fact]
    public void UploadWaitsForNameCompletionPreviewAndSaveThenStopsAtSteam()
    {
        LevelEditor editor = OpenEditor();
        SaveNewLevel(editor);
        LevelEditorUploadUI upload = LevelEditorUI.Instance.uploadOverlayPanel.GetComponent<LevelEditorUploadUI>();
        LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.NotUploading;
        LevelEditor.CurrentNameUniqueness = LevelEditor.NameCheckResult.Unique;
        LevelEditorUI.Instance.ButtonUpload();
        Assert.True(upload.gameObject.activeInHierarchy);
        Assert.True(upload.errorNotCompleted.activeSelf);
        Assert.True(upload.errorNoScreenshot.activeSelf);
        Assert.False(upload.requiresSave.activeSelf);
        upload.ButtonUpload();
        Assert.Equal(LevelEditor.UploadStatus.NotUploading, LevelEditor.CurrentUploadStatus); // not completed, no preview

        LevelEditor.SuccessfulLevelPlays.Add(editor.ugcLevel.md5Hash);
        File.WriteAllBytes(editor.GetCurrentPreviewImagePath(), new byte[] { 1 });
        try
        {
            LevelEditor.CurrentNameUniqueness = LevelEditor.NameCheckResult.NotUnique;
            Assert.False(upload.UploadAllowed());
            LevelEditor.CurrentNameUniqueness = LevelEditor.NameCheckResult.Unique;
            Assert.True(upload.UploadAllowed());
            editor.AddStairs(new Vector3(5f, 0f, 5f));
            EngineLoop.RunFrames(2);
            editor.ugcLevel.md5Hash = null; // edited since the save
            Assert.False(upload.UploadAllowed());
            editor.SaveCurrentLevel();
            LevelEditor.SuccessfulLevelPlays.Add(editor.ugcLevel.md5Hash);
            LevelEditorUI.Instance.ButtonUpload();
            Assert.False(upload.errorNotCompleted.activeSelf);
            Assert.True(upload.levelNameText.enabled);
            Assert.True(upload.checkingHash.activeSelf); // the published-content check is Steam's
            Assert.False(upload.uploadButton.interactable);
            upload.ButtonUpload();
            Assert.Equal(LevelEditor.UploadStatus.UploadFailed, LevelEditor.CurrentUploadStatus);
        }
        finally
        {
            LevelEditorUI.Instance.ButtonCloseMenuOverlay();
            LevelEditor.SuccessfulLevelPlays.Clear();
            LevelEditor.CurrentNameUniqueness = LevelEditor.NameCheckResult.Checking;
            LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.NotUploading;
        }
    }

    // Saving a new level under the name it already has (the save panel's SAVE NEW) keeps its preview image.
    [Fact]
    public void SaveUnderItsOwnNameKeepsThePreview()
    {
        LevelEditor editor = OpenEditor();
        File.WriteAllBytes(editor.GetCurrentPreviewImagePath(), new byte[] { 1 });
        editor.SaveLevel(LevelEditor.CurrentLevelSimpleName);
        Assert.True(File.Exists(LevelEditor.CurrentLevelFile));
        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(editor.GetCurrentPreviewImagePath()));
        Assert.False(LevelEditor.UnsavedChanges);
    }

    // While an upload hangs at Steam, the uploading panel offers its close button after its 60 s wait.
    [Fact]
    public void UploadingPanelOffersCloseWhileUploadHangs()
    {
        OpenEditor();
        GameObject close = LevelEditorUI.Instance.uploadingOverlayPanel.GetComponent<LevelEditorUploadingUI>().closeButton;
        LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.Uploading; // Steam's part: the upload started and never ends
        try
        {
            LevelEditorUI.Instance.ShowUploadingPanel();
            Assert.False(close.activeSelf);
            Assert.True(Game.RunUntil(() => close.activeSelf, 4000));
        }
        finally
        {
            LevelEditorUI.Instance.ButtonCloseMenuOverlay();
            LevelEditor.CurrentUploadStatus = LevelEditor.UploadStatus.NotUploading;
        }
    }

    static string WriteLevelFile(string name, byte version)
    {
        var level = new UGCLevel { levelName = name };
        string file = Path.Combine(Game.DataPath, name + ".lev");
        Assert.True(LevelEditor.SaveUGCLevelToFile(level, file));
        if (version != LevelEditor.CurrentVersion)
        {
            byte[] raw = new byte[0], packed = new byte[0];
            Assert.True(LZ4.decompressBuffer(File.ReadAllBytes(file), ref raw, true));
            raw[0] = version;
            Assert.True(LZ4.compressBuffer(raw, ref packed, 9, true));
            File.WriteAllBytes(file, packed);
        }
        return file;
    }

    // Main menu -> Workshop levels: a subscribed level installed on disk is listed (on a sort press) from the screen's
    // entry template; its thumbnail's Play plays it and records it as played. The installed item stands for what
    // Steam's queries would list: with Steam off the screen's list is empty.
    [Fact]
    public void WorkshopLevelFromDiskIsPlayedAndListedAsPlayed()
    {
        Game.ToMainMenu();
        var ugc = new JALVIRIOSteamUGC.UGCInstalled
        {
            levelFile = WriteLevelFile("Workshop", 8), publishedFileId = new Steamworks.PublishedFileId_t(4242), title = "Workshop",
            type = JALVIRIOSteamUGC.UGCInstalled.Type.Level, state = JALVIRIOSteamUGC.UGCInstalled.State.UpToDate, isSubscribed = true,
            visibility = default, // public: Steam's first visibility value
        };
        JALVIRIOSteamUGC.InstalledLevels.Add(ugc);
        try
        {
            UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>().UserLevels();
            var browser = UnityEngine.Object.FindObjectOfType<FinalMenuUGCLevels>();
            browser.scrollerSort.ButtonClicked();
            EngineLoop.RunFrames(2);
            var element = Assert.Single(browser.panelSubscribed.GetComponentsInChildren<MenuElementUGCLevel>());
            Assert.Equal("Workshop", element.levelTitle.text);
            element.playButton.GetComponent<MenuElementUGCThumbnail>().Play();
            Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditorPlay" && LevelEditorPlay.Instance != null, 3000));
            Assert.True(Game.RunUntil(() => LevelEditorPlay.StartedPlaying, 3000));
            Assert.False(LevelEditor.TestingLevel);
            Assert.Contains(4242UL, GameManager.PlayedUGCLevels);
        }
        finally
        {
            JALVIRIOSteamUGC.InstalledLevels.Remove(ugc);
            GameManager.PlayedUGCLevels.Remove(4242UL);
        }
    }

    // The harmless mistake: a level saved by a newer editor is refused, not played.
    [Fact]
    public void LevelFromNewerEditorIsRefused()
    {
        Game.ToMainMenu();
        string file = WriteLevelFile("Future", 9);
        var level = new UGCLevel();
        Assert.False(LevelEditor.LoadUGCLevelFromFile(file, ref level));
        GameManager.PlayUGCLevel(new JALVIRIOSteamUGC.UGCInstalled { levelFile = file, publishedFileId = new Steamworks.PublishedFileId_t(4343) });
        EngineLoop.RunFrames(30);
        Assert.Equal("FinalMenu", Game.Scene);
        Assert.DoesNotContain(4343UL, GameManager.PlayedUGCLevels);
    }

    // Each older file version (1..8) loads through its own branch of the reader.
    [Fact]
    public void EachSerialiserVersionLoads()
    {
        Game.ToMainMenu();
        for (byte v = 1; v <= 8; v++)
        {
            var level = new UGCLevel();
            if (v < 4)
            {
                // versions 1-3 lack the v4 section (1 also the v2 one): drop them from a current file
                byte[] raw = new byte[0], packed = new byte[0];
                Assert.True(LZ4.decompressBuffer(File.ReadAllBytes(WriteLevelFile("V" + v, 8)), ref raw, true));
                int nameEnd = 2 + raw[1];
                int v2 = BitConverter.ToInt32(raw, nameEnd);
                int v4 = BitConverter.ToInt32(raw, nameEnd + 4 + v2);
                byte[] main = raw[(nameEnd + 4 + v2 + 4 + v4)..];
                byte[] head = v == 1 ? raw[..nameEnd] : raw[..(nameEnd + 4 + v2)];
                byte[] file = new byte[head.Length + main.Length];
                head.CopyTo(file, 0); main.CopyTo(file, head.Length);
                file[0] = v;
                Assert.True(LZ4.compressBuffer(file, ref packed, 9, true));
                File.WriteAllBytes(Path.Combine(Game.DataPath, "V" + v + ".lev"), packed);
            }
            else
                WriteLevelFile("V" + v, v);
            Assert.True(LevelEditor.LoadUGCLevelFromFile(Path.Combine(Game.DataPath, "V" + v + ".lev"), ref level), "version " + v);
            Assert.Equal(v, level.version);
            Assert.Equal("V" + v, level.levelName);
        }
    }

    // Undo goes back to the state before the last change, redo forward again.
    [Fact]
    public void UndoAndRedoRestoreRecordedStates()
    {
        LevelEditor editor = OpenEditor();
        UGCLevel level = editor.ugcLevel;
        int rooms = level.roomStates.Count;
        editor.AddRoom(new Vector3(40f, 0f, 0f), new Vector3(50f, 0f, 10f), 6f);
        EngineLoop.RunFrames(2);
        Assert.Equal(rooms + 1, level.roomStates.Count);
        Assert.True(UGCLevel.BackOneState(level));
        Assert.Equal(rooms, level.roomStates.Count);
        Assert.True(UGCLevel.ForwardOneState(level));
        Assert.Equal(rooms + 1, level.roomStates.Count);
        Assert.False(UGCLevel.ForwardOneState(level));
    }

    // A new room takes the lowest id not in use.
    [Fact]
    public void NewRoomIdIsTheLowestFree()
    {
        LevelEditor editor = OpenEditor();
        editor.CreateNewLevel();
        UGCLevel level = editor.ugcLevel;
        editor.AddRoom(new Vector3(40f, 0f, 0f), new Vector3(50f, 0f, 10f), 6f);
        editor.AddRoom(new Vector3(60f, 0f, 0f), new Vector3(70f, 0f, 10f), 6f);
        Assert.Equal(new byte[] { 0, 1, 2 }, level.roomStates.Select(r => r.roomID).ToArray());
        editor.DeleteRoom(LevelEditor.GetRoomByID(1));
        Assert.Equal(1, level.GetNewRoomID(out bool success));
        Assert.True(success);
    }

    // The navmesh cache is used only for the same level version and hash.
    [Fact]
    public void PathCacheIsValidOnlyForItsLevel()
    {
        byte[] hash = System.Text.Encoding.UTF8.GetBytes("abc123");
        byte[] file = new byte[] { 0xFF, 0x2A, 0x41, 0x57, 0xFA, 0xFA, 2, 0, 1, 2, 1, 8, (byte)hash.Length, 0, 0, 0 }.Concat(hash).Concat(new byte[] { 7, 9 }).ToArray();
        Assert.True(LevelEditorPlay.CacheFileIsValid(8, "abc123", file, out byte[] graphs));
        Assert.Equal(new byte[] { 7, 9 }, graphs);
        Assert.False(LevelEditorPlay.CacheFileIsValid(8, "abc124", file, out _));
        Assert.False(LevelEditorPlay.CacheFileIsValid(7, "abc123", file, out _));
        Assert.False(LevelEditorPlay.CacheFileIsValid(8, "abc123", file[..12], out _));
    }
}
