// The engine's part of starting the game: what the Bootstrap scene and the managers prefab hold, and the
// game's own components that each scene carries. No game logic: the game's components do the rest.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameBoot
{
    public static GameObject Managers { get; private set; }

    // The persistent managers object and the Bootstrap scene, whose LoadScene leads to Splash and FinalMenu.
    public static void Start()
    {
        SceneManager.sceneContentRequested -= CreateSceneContent;
        SceneManager.sceneContentRequested += CreateSceneContent;
        Managers = new GameObject("Managers");
        Managers.SetActive(false);
        // The managers' synced object carries a scene object id, as TNet numbers a scene's objects (the game keeps ids
        // below NetObjectManager.FirstDynamicCommonNetObjectID for them); RFCs find their object by it.
        Managers.AddComponent<TNet.TNObject>().uid = 1;
        foreach (Type type in ManagerTypes)
            Managers.AddComponent(type);
        // The sound library asset, in its plainest form: one entry, on the code's own fallback event.
        var soundLibrary = Managers.AddComponent<SoundLibrary>();
        soundLibrary.sounds = new[] { new SoundLibrary.Sound { soundName = "test_01", fmodEventName = "event:/SFX/Global/test_01" } };
        Managers.GetComponent<JALVIRIOSoundManager>().soundLibrary = soundLibrary;
        foreach (Component c in Managers.GetComponents<Component>())
            FillSceneReferences(c);
        // The chat box prefab the game manager adds to a multiplayer level (ChatUI and the event system its input
        // field is selected through); a prefab is no scene object, so it waits under an inactive holder.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        prefabs.transform.SetParent(Managers.transform, false);
        Managers.GetComponent<GameManager>().chatPrefab = SceneChild<ChatUI>(prefabs, "Chat", typeof(UnityEngine.EventSystems.EventSystem)).gameObject;
        Managers.SetActive(true);
        new GameObject("LoadScene").AddComponent<LoadScene>();
    }

    static readonly Type[] ManagerTypes =
    {
        typeof(SteamManager), typeof(SteamNetworkManager), typeof(NetSceneManager), typeof(NetPlayerManager),
        typeof(NetObjectManager), typeof(InputSystem), typeof(GraphicsManager), typeof(LocalisationManager),
        typeof(GameManager), typeof(JALVIRIOSoundManager),
    };

    // A scene holds the engine objects (UI elements, child objects) that its components point at: each
    // null reference of an engine type gets a blank object in its place. The materials the scene gives
    // them are blank ones: a renderer's, a null material field's, the one entry of an empty material
    // list. An entity manager points at the blank enemy appearance table. Other assets (textures, clips, prefabs) stay missing.
    public static void FillSceneReferences(Component component)
    {
        if (component is Renderer renderer && renderer.sharedMaterial == null)
            renderer.sharedMaterial = new Material((Shader)null);
        if (component is EntityManager entities)
        {
            entities.enemyAppearances = EnemyAppearances;
            entities.enemyAppearancesToEnumMap = Array.ConvertAll(BaseAppearances, v => (int)v);
        }
        if (component.GetType().Assembly == typeof(GameObject).Assembly)
            return;
        for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)))
                    continue;
                if (f.GetValue(component) is Material[] { Length: 0 })
                    f.SetValue(component, new[] { new Material((Shader)null) });
                if (f.FieldType.Assembly != typeof(GameObject).Assembly || f.GetValue(component) as UnityEngine.Object != null)
                    continue;
                if (f.FieldType == typeof(Material))
                {
                    f.SetValue(component, new Material((Shader)null));
                    continue;
                }
                var child = new GameObject(f.Name);
                child.transform.SetParent(component.transform, false);
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(component, child);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    Component c = f.FieldType == typeof(Transform) ? child.transform : child.AddComponent(f.FieldType);
                    FillSceneReferences(c);
                    f.SetValue(component, c);
                }
                else
                    UnityEngine.Object.DestroyImmediate(child);
            }
        }
    }

    // What a scene holds of the game's own components, as the scene file would.
    static void CreateSceneContent(Scene scene, LoadSceneMode mode)
    {
        switch (scene.name)
        {
            case "Bootstrap":
                break;
            case "Splash":
                SceneObject("SplashLoad", typeof(SplashLoad));
                break;
            case "FinalMenu":
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                // The entity manager points at the Beneath screen's save-management popup, a prefab: it stays out of
                // play (its holder inactive), and the copy made when the screen's button opens it wakes.
                SceneObject("EntityManager", go =>
                {
                    var entities = go.GetComponent<EntityManager>();
                    entities.pcBeneathSaveManagement.SetActive(false);
                    entities.pcBeneathSaveManagement = SceneChild<BeneathSaveManagementPopup>(entities.pcBeneathSaveManagement, "BeneathSaveManagementPopup").gameObject;
                }, typeof(EntityManager));
            {
                var mainMenu = SceneObject("FinalMenu", typeof(FinalMenu), typeof(FinalMenuTransition), typeof(FinalMenuMainMenu)).GetComponent<FinalMenuMainMenu>();
                mainMenu.scenariosSoloGroup = ScenariosMenu().GetComponent<CanvasGroup>();
                mainMenu.arenaSoloGroup = ArenaMenu().GetComponent<CanvasGroup>();
                mainMenu.optionsGroup = OptionsMenu().GetComponent<CanvasGroup>();
                mainMenu.beneathGroup = BeneathMenu().GetComponent<CanvasGroup>();
                mainMenu.coopGroup = CoopMenu().GetComponent<CanvasGroup>();
                mainMenu.userLevelsGroup = UserLevelsMenu().GetComponent<CanvasGroup>();
                FillSceneReferences(mainMenu.creditsGroup.gameObject.AddComponent<FinalMenuTransition>());
                break;
            }
            case "LoadingScene":
                // The loading screen alternates its two loading-circle images.
                SceneObject("LoadingScreen", go => { var loading = go.GetComponent<LoadingScreen>(); loading.loadingCircle = Elements<UnityEngine.UI.Image>(loading, 2, typeof(RectTransform)); }, typeof(LoadingScreen));
                break;
            case "CoveCreditsScene":
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                SceneObject("Credits", typeof(CreditsScene), typeof(CreditsSceneMenu));
                break;
            case "BikerBar":
            case "Disco":
            case "Prison":
            case "PirateCove":
            case "Saloon":
                LevelSceneContent();
                SceneObject("LevelExitZone", typeof(TNet.TNObject), typeof(BoxCollider), typeof(MeshRenderer), typeof(LevelExitZone)).GetComponent<BoxCollider>().isTrigger = true;
                break;
            case "Sandbox":
                LevelSceneContent();
                SceneObject("SandboxLevel", typeof(SandboxLevel));
                // A cheat button is a toggle: it stays pressed until pressed again.
                foreach (Type type in new[] { typeof(WorldButtonInvincibility), typeof(WorldButtonUnlimitedPower), typeof(WorldButtonUnbreakableWeapons), typeof(WorldButtonAlwaysKOKick), typeof(WorldButtonEnemiesIgnorePlayer), typeof(WorldButtonEnemiesKillEachother) })
                    SceneObject(type.Name, typeof(BoxCollider), type, typeof(WorldButton)).GetComponent<WorldButton>().stayPressed = true;
                // The spawner's area is a pad that it spawns on top of (its renderer's bounds; the pad's mesh is art).
                SceneObject("WorldButtonSpawner", go => go.GetComponent<WorldButtonSpawner>().spawnArea = SceneChild<SpawnArea>(go, "spawnArea", typeof(MeshRenderer)),
                    typeof(BoxCollider), typeof(WorldButtonSpawner), typeof(WorldButton));
                SceneObject("WorldButtonCleanUpSandbox", typeof(BoxCollider), typeof(WorldButtonCleanUpSandbox), typeof(WorldButton));
                break;
            case "CustomTextureMenu":
            {
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                MainCamera();
                var go = new GameObject("CustomTextureMenu");
                go.SetActive(false);
                var menu = go.AddComponent<CustomTextureMenu>();
                FillSceneReferences(menu);
                menu.heads = Elements<MenuElementTextureItem>(menu, 5, typeof(CanvasGroup), typeof(UnityEngine.UI.RawImage));
                menu.bodies = Elements<MenuElementTextureItem>(menu, 5, typeof(CanvasGroup), typeof(UnityEngine.UI.RawImage));
                menu.previewGuys = Elements<CrowdMember>(menu, 5);
                menu.crowdMember = Elements<CrowdMember>(menu, 1)[0];
                menu.uploadButton = Elements<JALVIRIOButton>(menu, 1)[0];
                menu.loadUI = Elements<CustomTextureLoadUI>(menu, 1)[0];
                TemplateButton(menu.loadUI.templateButton);
                var upload = menu.uploadOverlayPanel.AddComponent<CustomTextureUploadUI>();
                FillSceneReferences(upload);
                upload.uploadButton = Elements<JALVIRIOButton>(upload, 1)[0];
                upload.updateButton = Elements<JALVIRIOButton>(upload, 1)[0];
                FillSceneReferences(menu.uploadingOverlayPanel.AddComponent<CustomTextureUploadingUI>());
                go.SetActive(true);
                break;
            }
            case "CustomMusicMenu":
            {
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                MainCamera();
                var go = new GameObject("CustomMusicMenu");
                go.SetActive(false);
                var menu = go.AddComponent<CustomMusicMenu>();
                FillSceneReferences(menu);
                menu.listElements = Elements<CustomMusicListElement>(menu, 14);
                foreach (CustomMusicListElement e in menu.listElements)
                    foreach (GameObject b in new[] { e.playButton, e.stopButton, e.addButton, e.minusButton })
                        b.AddComponent<UnityEngine.UI.Button>();
                menu.uploadButton = Elements<JALVIRIOButton>(menu, 1)[0];
                menu.musicSource = Elements<JALVIRIOSoundSource>(menu, 1)[0];
                menu.loadUI = Elements<CustomMusicLoadUI>(menu, 1)[0];
                TemplateButton(menu.loadUI.templateButton);
                var upload = menu.uploadOverlayPanel.AddComponent<CustomMusicUploadUI>();
                FillSceneReferences(upload);
                upload.uploadButton = Elements<JALVIRIOButton>(upload, 1)[0];
                upload.updateButton = Elements<JALVIRIOButton>(upload, 1)[0];
                FillSceneReferences(menu.uploadingOverlayPanel.AddComponent<CustomMusicUploadingUI>());
                go.SetActive(true);
                break;
            }
            case "LevelEditor":
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                SceneObject("EntityManager", typeof(EntityManager));
                EditorSceneObject("LevelEditor", typeof(LevelEditor), typeof(LevelEditorUI), typeof(LevelEditorRoomPlacer), typeof(IsoCamera), typeof(JALVIRIOSoundSource));
                break;
            case "LevelEditorPlay":
                LevelSceneContent();
                var starts = new GameObject("PlayerStartPositions");
                starts.SetActive(false);
                starts.AddComponent<PlayerStartPositions>().playerSpawnPoints = Array.ConvertAll(new int[4], i => new GameObject("PlayerSpawn").transform);
                starts.SetActive(true);
                SceneObject("Pathfinding", typeof(ScenePathfindingSettings));
                // The A* object; its graph list holds the recast graph the level's navmesh is built on.
                SceneObject("AstarPath", typeof(AstarPath));
                EditorSceneObject("LevelEditorPlay", typeof(LevelEditorPlay));
                break;
            case "Arena":
            {
                LevelSceneContent();
                // The wave icons' canvas; its sprite slots are as many as a challenge's waves, the sprites (assets) missing.
                var hud = new GameObject("ArenaChallengeIcons");
                hud.SetActive(false);
                hud.AddComponent<RectTransform>();
                hud.AddComponent<Canvas>();
                hud.AddComponent<CanvasGroup>();
                var icons = hud.AddComponent<ArenaChallengeIcons>();
                FillSceneReferences(icons);
                icons.blankSprites = icons.filledSprites = icons.bigWaveSprites = new Sprite[10];
                foreach (GameObject image in new[] { icons.waveImage, icons.bigWaveImage })
                    image.AddComponent<UnityEngine.UI.Image>().gameObject.AddComponent<UnityEngine.UI.Outline>();
                new GameObject("Link").transform.SetParent(icons.waveImage.transform, false);
                foreach (GameObject text in new[] { icons.waveCompleteTextObject, icons.challengeCompleteTextObject, icons.challengeFailedTextObject })
                    text.AddComponent<UnityEngine.UI.Text>();
                hud.SetActive(true);
                var go = new GameObject("Arena");
                go.SetActive(false);
                go.AddComponent<TNet.TNObject>();
                FillSceneReferences(go.AddComponent<ArenaEnvironment>());
                var arena = go.AddComponent<Arena>();
                FillSceneReferences(arena);
                arena.statsObject.AddComponent<RectTransform>();
                arena.statsObject.AddComponent<CanvasGroup>();
                FillSceneReferences(arena.statsObject.AddComponent<EndOfArenaWaveStats>());
                var stats = arena.statsObject.AddComponent<ArenaStatsUI>();
                FillSceneReferences(stats);
                stats.anyLevelSelect = AnyLevelSelect(arena.statsObject);
                arena.statsObject.GetComponent<CanvasGroup>().alpha = 0f;
                arena.musicSource = SceneChild<JALVIRIOSoundSource>(go, "musicSource");
                arena.senators = new[] { SceneChild<Animator>(go, "senator"), SceneChild<Animator>(go, "senator"), SceneChild<Animator>(go, "senator") };
                SceneObject("Floor", typeof(MeshFilter), typeof(MeshRenderer), typeof(ArenaFloorMesh), typeof(FloorGrid));
                arena.leaderboardUI = LeaderboardUI(go);
                arena.challenges = ArenaChallenges;
                go.SetActive(true);
                break;
            }
            case "EndlessArena":
            {
                LevelSceneContent();
                SceneObject("EndlessArena", go =>
                {
                    var endless = go.GetComponent<EndlessArena>();
                    var environment = endless.arenaEnvironment = SceneChild<EndlessArenaEnvironment>(go, "arenaEnvironment");
                    // A cloth in each cloth group; the day cycle's four lighting settings, in their plainest form.
                    environment.cloths1 = Elements<MeshRenderer>(environment, 1);
                    environment.cloths2 = Elements<MeshRenderer>(environment, 1);
                    environment.settings = Array.ConvertAll(new int[4], i => new EndlessArenaEnvironment.EnviroSettings());
                    endless.leaderboardUI = LeaderboardUI(go);
                }, typeof(EndlessArena));
                break;
            }
            case "BeneathHub":
            {
                LevelSceneContent();
                SceneObject("RunStartZone", typeof(BoxCollider), typeof(RunStartZone)).GetComponent<BoxCollider>().isTrigger = true;
                // The HUD's power radial menu, whose icons the class panels show; its icon sprites are art (one blank icon).
                var radialMenu = SceneObject("PowersRadialMenu", go =>
                {
                    var menu = go.GetComponent<PowersRadialMenu>();
                    menu.icons = new PowersRadialMenu.Icon[1];
                    menu.powerBackgrounds = Elements<UnityEngine.UI.Image>(menu, 4, typeof(RectTransform));
                    menu.powerIcons = Elements<UnityEngine.UI.Image>(menu, 4, typeof(RectTransform));
                    menu.powerLocks = Elements<UnityEngine.UI.Image>(menu, 4, typeof(RectTransform));
                    menu.powerTexts = Elements<UnityEngine.UI.Text>(menu, 4, typeof(RectTransform));
                }, typeof(PowersRadialMenu)).GetComponent<PowersRadialMenu>();
                // A zone per base class, each with its class panel (the ability icons, one per upgrade pair, are art).
                for (var classType = PTTRPlayer.PlayerClass.Brawler; classType <= PTTRPlayer.PlayerClass.Vanguard; classType++)
                {
                    SceneObject("ClassSelectZone" + classType, go =>
                    {
                        go.GetComponent<BoxCollider>().isTrigger = true;
                        var zone = go.GetComponent<ClassSelectZone>();
                        zone.classType = classType;
                        zone.classInfoUI = SceneChild<ClassInfoUI>(go, "classInfoUI", typeof(CanvasGroup));
                        zone.classInfoUI.qAbilitiesSprites = new Sprite[5];
                        zone.classInfoUI.powersRadialMenu = radialMenu;
                    }, typeof(BoxCollider), typeof(ClassSelectZone));
                }
                // The energy shop with its Inheritance I entry; the entry's button is a child, as in the scene.
                var shop = SceneObject("PersistentUpgradeUI", typeof(PersistentUpgradeUI));
                var entry = new GameObject("PersistentUpgradeButton");
                entry.SetActive(false);
                entry.transform.SetParent(shop.transform, false);
                new GameObject("Button", typeof(JALVIRIOButton)).transform.SetParent(entry.transform, false);
                var upgrade = entry.AddComponent<PersistentUpgradeButton>();
                upgrade.upgrade = Beneath.ProgressionUpgrades.Inheritance1;
                FillSceneReferences(upgrade);
                entry.SetActive(true);
                break;
            }
            case "BeneathLevel":
            {
                LevelSceneContent();
                SceneObject("ModuleLevelGenerator", go => go.GetComponent<ModuleLevelGenerator>().level = go.AddComponent<BeneathLevel>(), typeof(ModuleLevelGenerator));
                break;
            }
            default:
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                break;
        }
    }

    // The level editor's object (editor or test play): its lists of parts (empty: their entries are
    // prefab data) beside the given components, each pointing at the others as the scene links them.
    static GameObject EditorSceneObject(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type type in new[] { typeof(LevelEditorPaintMaterials), typeof(LevelEditorWeapons), typeof(LevelEditorProps), typeof(LevelEditorCharacters), typeof(LevelEditorDoors), typeof(LevelEditorMusic) })
            go.AddComponent(type);
        foreach (Type type in components)
            go.AddComponent(type);
        foreach (Component c in go.GetComponents<Component>())
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(c) as Component == null && go.GetComponent(f.FieldType) != null)
                    f.SetValue(c, go.GetComponent(f.FieldType));
            FillSceneReferences(c);
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.FieldType.IsValueType && f.FieldType.Assembly == c.GetType().Assembly)
                {
                    object value = f.GetValue(c);
                    foreach (FieldInfo g in f.FieldType.GetFields())
                        if (typeof(Component).IsAssignableFrom(g.FieldType) && !g.FieldType.IsAbstract && g.GetValue(value) == null)
                            g.SetValue(value, new GameObject(g.Name).AddComponent(g.FieldType));
                    f.SetValue(c, value);
                }
        }
        // The paint palette's slots (its materials are assets): blank materials for the first ten.
        go.GetComponent<LevelEditorPaintMaterials>().all = Array.ConvertAll(new Material[10], m => new Material((Shader)null));
        if (go.GetComponent<LevelEditor>() is LevelEditor editor)
        {
            foreach (Component selector in new Component[] { editor.wallCornerSelectorPrefab.AddComponent<WallCornerSelector>(), editor.wallCenterSelectorPrefab.AddComponent<WallCenterSelector>() })
                foreach (FieldInfo f in selector.GetType().GetFields())
                    if (f.FieldType == typeof(Renderer))
                        f.SetValue(selector, new GameObject(f.Name).AddComponent<MeshRenderer>());
            var ui = go.GetComponent<LevelEditorUI>();
            // The mode buttons: an image with a label, as a UI button is built.
            foreach (FieldInfo f in typeof(LevelEditorUI).GetFields())
                if (f.FieldType == typeof(UnityEngine.UI.Button))
                {
                    var button = (UnityEngine.UI.Button)f.GetValue(ui);
                    button.gameObject.AddComponent<UnityEngine.UI.Image>();
                    Elements<UnityEngine.UI.Text>(button, 1);
                }
            ui.selectorWindow = SceneChild<LevelEditorSelector>(go, "selectorWindow", typeof(CanvasGroup));
            ui.loadUI = Elements<LevelEditorLoadUI>(ui.loadOverlayPanel.transform, 1)[0];
            foreach (GameObject template in new[] { ui.loadUI.templateButton, ui.loadUI.templateBackupButton, ui.loadUI.templateBackupLastSuccessButton })
                TemplateButton(template);
            // The custom appearances panel: four texture pack slots (picker and preview images), twelve
            // appearance rows (a head and body toggle per pack image) with a fallback picker each.
            var textures = ui.customTextureMenu = Elements<LevelEditorCustomTextureMenu>(ui.customAppearancesOverlayPanel.transform, 1)[0];
            textures.packDropdowns = Elements<UnityEngine.UI.Dropdown>(textures, 4);
            textures.packImages = Elements<LevelEditorCustomTexturePackImages>(textures, 4);
            foreach (LevelEditorCustomTexturePackImages images in textures.packImages)
            {
                images.heads = Elements<UnityEngine.UI.RawImage>(images, 5);
                images.bodies = Elements<UnityEngine.UI.RawImage>(images, 5);
            }
            textures.appearances = Elements<LevelEditorCustomTextureAppearance>(textures, 12);
            textures.fallbacks = Elements<UnityEngine.UI.Dropdown>(textures, 12);
            for (int i = 0; i < textures.appearances.Length; i++)
            {
                textures.appearances[i].appearanceIndex = i;
                textures.appearances[i].packToggles = Elements<LevelEditorCustomTexturePackToggle>(textures.appearances[i], 4);
                foreach (LevelEditorCustomTexturePackToggle toggles in textures.appearances[i].packToggles)
                {
                    toggles.headToggles = Elements<UnityEngine.UI.Toggle>(toggles, 5);
                    toggles.bodyToggles = Elements<UnityEngine.UI.Toggle>(toggles, 5);
                }
            }
            // The custom music panel: four music pack slots. Each slot's picker calls its menu's PackChanged.
            var music = ui.customMusicMenu = Elements<LevelEditorCustomMusicMenu>(ui.customMusicOverlayPanel.transform, 1)[0];
            music.packDropdowns = Elements<UnityEngine.UI.Dropdown>(music, 4);
            for (int i = 0; i < 4; i++)
            {
                int slot = i;
                textures.packDropdowns[i].onValueChanged.AddListener(v => textures.PackChanged(slot));
                music.packDropdowns[i].onValueChanged.AddListener(v => music.PackChanged(slot));
            }
            ui.uploadOverlayPanel.AddComponent<RectTransform>();
            var upload = ui.uploadOverlayPanel.AddComponent<LevelEditorUploadUI>();
            FillSceneReferences(upload);
            upload.uploadButton = Elements<JALVIRIOButton>(upload, 1)[0];
            upload.updateButton = Elements<JALVIRIOButton>(upload, 1)[0];
            upload.scrollerLevel = SceneChild<FinalMenuScrollerButton>(upload.gameObject, "scrollerLevel", typeof(JALVIRIOButton));
            upload.scrollerPreview = SceneChild<FinalMenuScrollerButton>(upload.gameObject, "scrollerPreview", typeof(JALVIRIOButton));
            FillSceneReferences(ui.uploadingOverlayPanel.AddComponent<LevelEditorUploadingUI>());
        }
        go.SetActive(true);
        return go;
    }

    // A scene's camera, tagged as the main one.
    static void MainCamera()
    {
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
    }

    // The elements a scene component holds in an array: one child object each, with the given components.
    static T[] Elements<T>(Component owner, int count, params Type[] with) where T : Component
    {
        var items = new T[count];
        for (int i = 0; i < count; i++)
        {
            var child = new GameObject(typeof(T).Name + i);
            child.transform.SetParent(owner.transform, false);
            foreach (Type type in with)
                FillSceneReferences(child.AddComponent(type));
            FillSceneReferences(items[i] = child.AddComponent<T>());
        }
        return items;
    }

    // A scroll list's inactive template button, which the list copies for each entry.
    static void TemplateButton(GameObject button)
    {
        button.SetActive(false);
        button.AddComponent<RectTransform>();
        FillSceneReferences(button.AddComponent<JALVIRIOButton>());
        FillSceneReferences(button.AddComponent<FinalMenuStandardButton>());
    }

    // The FinalMenu scene's scenario picker: its scrollers and leaderboard panel are game components. The scrollers'
    // label keys are scene data; their counts are the level positions (LevelScrollerIndexToLevelIndex: five levels,
    // the cove at night, the testing level), the two play modes and the leaderboard display types.
    static GameObject ScenariosMenu()
    {
        return MenuScreen<FinalMenuScenarios>("ScenariosSolo", (go, menu) =>
        {
            menu.levelScroller = Scroller(go, "levelScroller", 7);
            menu.levelScrollerConsoles = SceneChild<FinalMenuScrollerButton>(go, "levelScrollerConsoles", typeof(JALVIRIOButton));
            menu.modeScroller = Scroller(go, "modeScroller", 2);
            menu.leaderboardScroller = Scroller(go, "leaderboardScroller", 3);
            menu.leaderboardUI = LeaderboardUI(go);
            menu.playButton = SceneChild<FinalMenuStandardButton>(go, "playButton", typeof(JALVIRIOButton));
            // The modifiers panel: one toggle per modifier, named "Toggle-<Modifier>" as ModifierToggle reads it.
            menu.modifiersGroup = SceneChild<CanvasGroup>(go, "modifiersGroup", typeof(FinalMenuTransition));
            foreach (LevelModifiers.Modifier m in Enum.GetValues(typeof(LevelModifiers.Modifier)))
                if (m != LevelModifiers.Modifier.None)
                    SceneChild<ModifierToggle>(menu.modifiersGroup.gameObject, "Toggle-" + m, typeof(UnityEngine.UI.Toggle));
        });
    }

    // The FinalMenu scene's Beneath screen: the save slot scroller (the three single-player slots), the watch-intro
    // scroller (off, on), the boss scroll (its renderer's five material slots blank: the materials are assets) and Play.
    static GameObject BeneathMenu()
    {
        return MenuScreen<FinalMenuBeneath>("Beneath", (go, menu) =>
        {
            menu.stateScroller = Scroller(go, "stateScroller", 3);
            menu.watchIntroScroller = Scroller(go, "watchIntroScroller", 2);
            menu.scroll = SceneChild<FinalMenuBeneathScroll>(go, "scroll", typeof(MeshRenderer));
            menu.scroll.scrollRenderer = menu.scroll.GetComponent<MeshRenderer>();
            menu.scroll.scrollRenderer.sharedMaterials = Array.ConvertAll(new Material[5], m => new Material((Shader)null));
            menu.playButton = SceneChild<FinalMenuStandardButton>(go, "playButton", typeof(JALVIRIOButton));
        });
    }

    // The FinalMenu scene's Workshop levels screen: the sort scroller (newest, highest rated, unplayed, upload date), the
    // subscribed and favourites panels the list fills, the modifiers panel and the list's level entry. The entry is a prefab:
    // held under an inactive object, so only its copies in the list take part. Its favourite and vote buttons tint their images.
    static GameObject UserLevelsMenu()
    {
        return MenuScreen<FinalMenuUGCLevels>("UserLevels", (go, menu) =>
        {
            menu.scrollerSort = Scroller(go, "scrollerSort", 4);
            menu.modifiersGroup = SceneChild<CanvasGroup>(go, "modifiersGroup", typeof(FinalMenuTransition));
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var entry = SceneChild<MenuElementUGCLevel>(prefabs, "levelThumbPrefab", typeof(RectTransform), typeof(CanvasGroup));
            entry.playButton = SceneChild<MenuElementUGCThumbnail>(entry.gameObject, "playButton", typeof(JALVIRIOButton)).GetComponent<JALVIRIOButton>();
            foreach ((GameObject button, UnityEngine.UI.Image image) in new[] { (entry.favourite, entry.favouriteImage), (entry.thumbsUp, entry.thumbsUpImage), (entry.thumbsDown, entry.thumbsDownImage) })
                button.AddComponent<SetColourIfHovered>().graphic = image;
            menu.levelThumbPrefab = entry.gameObject;
        });
    }

    // The challenge definitions the Arena scene points at (assets), in their plainest form: one per challenge the arena
    // screen offers, each with as many fights as the game counts to complete it; a fight's enemies, traps and weapons are prefab data.
    static readonly ArenaChallenge[] ArenaChallenges = Array.ConvertAll(Arena.NumFightsInChallenge, fights =>
    {
        var asset = ScriptableObject.CreateInstance<ArenaChallenge>();
        for (int i = 0; i < fights; i++)
            asset.challenge.fights.Add(new Arena.Challenge.Fight());
        return asset;
    });

    // The enemy appearance assets an entity manager points at, in their plainest form: one per appearance below the custom
    // ones (the game makes those at run time), named as its asset is, with one head material group of blank materials;
    // each appearance's entry stands at its own value.
    static readonly EnemyAppearance.EnumEnemyAppearance[] BaseAppearances = Enum.GetValues<EnemyAppearance.EnumEnemyAppearance>()[..(int)EnemyAppearance.EnumEnemyAppearance.CustomAppearance0];
    static readonly EnemyAppearance[] EnemyAppearances = Array.ConvertAll(BaseAppearances, appearance =>
    {
        var asset = ScriptableObject.CreateInstance<EnemyAppearance>();
        asset.name = "Appearance" + appearance.ToString().Split('_')[^1];
        var blank = new Material((Shader)null);
        asset.overrideHeadMaterial = new[] { new Enemy.HeadMaterialGroup { face = blank, faceWince = blank, faceDead = blank, faceMad = blank, faceBlink = blank, facePain = blank } };
        return asset;
    });

    // The FinalMenu scene's arena screen; its scrollers' label keys are scene data, their counts are the modes and challenges.
    static GameObject ArenaMenu()
    {
        return MenuScreen<FinalMenuArena>("ArenaSolo", (go, menu) =>
        {
            menu.modeScroller = Scroller(go, "modeScroller", 2);
            menu.challengeScroller = Scroller(go, "challengeScroller", 5);
            menu.leaderboardScroller = Scroller(go, "leaderboardScroller", 3);
            menu.leaderboardUI = LeaderboardUI(go);
            menu.challengeDetails = SceneChild<ChallengeOption>(go, "challengeDetails");
            new GameObject("Link").transform.SetParent(menu.challengeDetails.waveImage.transform, false);
            menu.challengeCanvasGroups = new[] { SceneChild<CanvasGroup>(go, "challengeGroup") };
        });
    }

    // The co-op host's level picker (the co-op screen's, an arena end's, a level end's): its scrollers count the modes
    // (scenario, arena, player level, Beneath), the scenario positions, the challenges and the Beneath co-op save slots.
    static FinalMenuAnyLevelSelect AnyLevelSelect(GameObject parent)
    {
        var levelSelect = new GameObject("anyLevelSelect");
        levelSelect.SetActive(false);
        levelSelect.transform.SetParent(parent.transform, false);
        var select = levelSelect.AddComponent<FinalMenuAnyLevelSelect>();
        FillSceneReferences(select);
        select.scrollerMode = Scroller(levelSelect, "scrollerMode", 4);
        select.scrollerMode.gameObject.AddComponent<RectTransform>();
        select.scrollerScenario = Scroller(levelSelect, "scrollerScenario", 10);
        select.scrollerChallenge = Scroller(levelSelect, "scrollerChallenge", 5);
        select.scrollerBeneathSaves = Scroller(levelSelect, "scrollerBeneathSaves", 3);
        select.challengeDetails = SceneChild<ChallengeOption>(levelSelect, "challengeDetails");
        select.buttonUGC = SceneChild<FinalMenuStandardButton>(levelSelect, "buttonUGC", typeof(RectTransform));
        select.subscribedUGCPanel.AddComponent<CanvasGroup>();
        return select;
    }

    // The FinalMenu scene's co-op screen: its two tabs (the level picker's first), the server type (public, friends,
    // private) and player count (2 to 4) scrollers, the server and player list templates and the host's level picker.
    static GameObject CoopMenu()
    {
        return MenuScreen<FinalMenuMultiplayer>("Coop", (go, menu) =>
        {
            FillSceneReferences(menu);
            menu.verifyShowingTransition = go.GetComponent<FinalMenuTransition>();
            menu.serverTypeScroller = Scroller(go, "serverTypeScroller", 3);
            menu.maxPlayersScroller = Scroller(go, "maxPlayersScroller", 3);
            menu.backButton = SceneChild<FinalMenuStandardButton>(go, "backButton", typeof(JALVIRIOButton));
            menu.findGameButton = SceneChild<FinalMenuStandardButton>(go, "findGameButton", typeof(JALVIRIOButton));
            menu.refreshButton = SceneChild<FinalMenuStandardButton>(go, "refreshButton", typeof(JALVIRIOButton));
            menu.challengeDetailsInfo = SceneChild<ChallengeOption>(go, "challengeDetailsInfo");
            menu.userLevelsForCoop = SceneChild<FinalMenuTransition>(go, "userLevelsForCoop", typeof(CanvasGroup));
            var tabsObject = new GameObject("tabMenu");
            tabsObject.SetActive(false);
            tabsObject.transform.SetParent(go.transform, false);
            var tabs = menu.tabMenu = tabsObject.AddComponent<TabMenu>();
            FillSceneReferences(tabs);
            tabs.tabObjects = Array.ConvertAll(Elements<RectTransform>(tabs, 2), tab => tab.gameObject);
            tabs.tabNames = new[] { "", "" };
            tabs.leftTabButton = SceneChild<JALVIRIOButton>(tabs.gameObject, "leftTabButton", typeof(UnityEngine.UI.Image));
            tabs.centerTabButton = SceneChild<JALVIRIOButton>(tabs.gameObject, "centerTabButton", typeof(UnityEngine.UI.Image));
            tabs.rightTabButton = SceneChild<JALVIRIOButton>(tabs.gameObject, "rightTabButton", typeof(UnityEngine.UI.Image));
            tabs.gameObject.SetActive(true);
            menu.anyLevelSelect = AnyLevelSelect(tabs.tabObjects[0]);
            menu.anyLevelSelect.gameObject.SetActive(true);
            menu.serverEntryTemplate.SetActive(false);
            menu.serverEntryTemplate.AddComponent<RectTransform>();
            FillSceneReferences(menu.serverEntryTemplate.AddComponent<FinalMenuServerEntryUI>());
            menu.serverListScrollContent.gameObject.AddComponent<RectTransform>();
            menu.playerListEntryTemplate.SetActive(false);
            menu.playerListEntryTemplate.AddComponent<RectTransform>();
            FillSceneReferences(menu.playerListEntryTemplate.AddComponent<ConnectedPlayerEntryUI>());
            menu.bossesUnbeaten = Elements<UnityEngine.UI.Image>(menu, 4);
            menu.bossesBeaten = Elements<UnityEngine.UI.Image>(menu, 4);
        });
    }

    // A FinalMenu screen: its canvas group, the transition that shows it and the screen's component, whose links setUp
    // makes before the screen wakes; what they leave null gets a blank scene object.
    static GameObject MenuScreen<T>(string name, Action<GameObject, T> setUp) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<CanvasGroup>();
        FillSceneReferences(go.AddComponent<FinalMenuTransition>());
        var menu = go.AddComponent<T>();
        setUp(go, menu);
        FillSceneReferences(menu);
        go.SetActive(true);
        return go;
    }

    static FinalMenuScrollerButton Scroller(GameObject parent, string name, int count)
    {
        var child = new GameObject(name);
        child.SetActive(false);
        child.transform.SetParent(parent.transform, false);
        FillSceneReferences(child.AddComponent<JALVIRIOButton>());
        var scroller = child.AddComponent<FinalMenuScrollerButton>();
        FillSceneReferences(scroller);
        scroller.labels = new string[count];
        for (int i = 0; i < count; i++)
            scroller.labels[i] = "";
        child.SetActive(true);
        return scroller;
    }

    // A leaderboard panel: its rows are copies of its row template (a LeaderboardEntryUI), inside its UI-rect scroll content.
    static FinalMenuLeaderboardUI LeaderboardUI(GameObject parent)
    {
        var ui = SceneChild<FinalMenuLeaderboardUI>(parent, "leaderboardUI");
        ui.scrollContent = ui.scrollContent.gameObject.AddComponent<RectTransform>();
        ui.entryTemplate.transform.SetParent(ui.scrollContent, false);
        ui.entryTemplate.AddComponent<RectTransform>();
        FillSceneReferences(ui.entryTemplate.AddComponent<LeaderboardEntryUI>());
        return ui;
    }

    static T SceneChild<T>(GameObject parent, string name, params Type[] alongside) where T : Component
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        foreach (Type type in alongside)
            FillSceneReferences(child.AddComponent(type));
        T component = child.AddComponent<T>();
        FillSceneReferences(component);
        return component;
    }

    // The game's components every level scene holds: its managers and the player.
    public static void LevelSceneContent()
    {
        SceneObject("AddMissingManagers", typeof(AddMissingManagers));
        // The level music streams on its music source.
        SceneObject("Level", go => go.GetComponent<LevelMusic>().musicSources = new[] { SceneChild<JALVIRIOSoundSource>(go, "musicSource") },
            typeof(Level), typeof(LevelSetup), typeof(LevelProgression), typeof(EntityManager), typeof(EnemyManager), typeof(LevelMusic));
        // The sound occlusion manager, into which the level's baked zones and portals are copied when it wakes.
        SceneObject("SoundOcclusionManager", typeof(SoundOcclusionManager));
        // The player: its camera is the scene's main camera and hears through the sound occlusion listener; its rig holds the IK and the arm and foot weapons.
        var player = new GameObject("Player");
        player.SetActive(false);
        foreach (Type type in new[] { typeof(CapsuleCollider), typeof(CharacterController), typeof(Rigidbody), typeof(PTTRFirstPersonController), typeof(WeaponAttack), typeof(PTTRPlayer) })
            FillSceneReferences(player.AddComponent(type));
        player.GetComponent<PTTRPlayer>().mainCamera.tag = "MainCamera";
        // The camera keeps the frames of the GIF replay.
        FillSceneReferences(player.GetComponent<PTTRPlayer>().mainCamera.gameObject.AddComponent<GifCapture>());
        SceneChild<SoundOcclusionListener>(player.GetComponent<PTTRPlayer>().mainCamera.gameObject, "SoundOcclusionListener");
        SceneChild<RootMotion.FinalIK.FullBodyBipedIK>(player, "Rig");
        player.GetComponent<WeaponAttack>().armsWeapon = SceneChild<ArmsWeapon>(player, "armsWeapon");
        player.GetComponent<WeaponAttack>().footWeapon = SceneChild<ArmsWeapon>(player, "footWeapon");
        player.SetActive(true);
        // The pause menu holds the bug report form and the GIF maker (its capture toggle a menu button); the end panel its return-to-menu button.
        SceneObject("PauseMenu", go =>
        {
            SceneChild<BugReporter>(go, "BugReporter", typeof(CanvasGroup));
            var gifMaker = go.GetComponent<PauseMenu>().gifMakerGroup.gameObject.AddComponent<DisplayReplayTextures>();
            gifMaker.gifCaptureEnabledText = SceneChild<FinalMenuStandardButton>(gifMaker.gameObject, "gifCaptureEnabledText", typeof(JALVIRIOButton));
            FillSceneReferences(gifMaker);
        }, typeof(CanvasGroup), typeof(PauseMenu));
        // The host's level picker is among the end panel's multiplayer objects.
        SceneObject("WinLoseUI", go =>
        {
            var winLose = go.GetComponent<WinLoseUI>();
            winLose.returnToMenuText = SceneChild<FinalMenuStandardButton>(go, "returnToMenuText", typeof(JALVIRIOButton));
            winLose.anyLevelSelect = AnyLevelSelect(go);
            winLose.multiplayerObjects = new[] { winLose.anyLevelSelect.gameObject };
        }, typeof(RectTransform), typeof(CanvasGroup), typeof(EndOfLevelStats), typeof(WinLoseUI));
    }

    // The main menu's options section: a widget per option, each bound to its setting and its control's
    // onValueChanged wired to the widget, as the scene file holds them.
    static GameObject OptionsMenu()
    {
        var section = SceneObject("OptionsMenu", typeof(CanvasGroup), typeof(FinalMenuTransition));
        OptionWidget(section, "MotionBlur", go => { go.GetComponent<FinalMenuScrollerButton>().labels = new[] { "OFF", "ON" }; go.GetComponent<FinalMenuOptionScrollToggle>().setting = FinalMenuOptionScrollToggle.Setting.MotionBlur; },
            typeof(JALVIRIOButton), typeof(FinalMenuScrollerButton), typeof(FinalMenuOptionScrollToggle));
        foreach (var setting in new[] { FinalMenuOptionToggle.Setting.InvertYLook, FinalMenuOptionToggle.Setting.GamepadVibration, FinalMenuOptionToggle.Setting.ShowCrosshair })
            OptionWidget(section, setting.ToString(), go => { go.GetComponent<FinalMenuOptionToggle>().setting = setting; go.GetComponent<JALVIRIOToggle>().group = null; }, typeof(JALVIRIOToggle), typeof(FinalMenuOptionToggle));
        foreach (var setting in new[] { SettingsManager.SettingKeys.VolumeMaster, SettingsManager.SettingKeys.VolumeEffects, SettingsManager.SettingKeys.VolumeMusic })
            OptionWidget(section, setting.ToString(), go => { var s = go.GetComponent<SettingSlider>(); s.setting = setting; s.slider.onValueChanged.AddListener(v => s.SliderChanged()); }, typeof(SettingSlider));
        OptionWidget(section, "Language", go => { var d = go.GetComponent<LocalisationDropdown>(); d.dropdown.onValueChanged.AddListener(v => d.DropdownChanged()); }, typeof(LocalisationDropdown));
        return section;
    }

    static void OptionWidget(GameObject section, string name, Action<GameObject> bind, params Type[] components) =>
        SceneObject(name, go => { go.transform.SetParent(section.transform, false); bind(go); }, components);

    // An object of a scene with the given game components; their engine references are in place
    // before they wake, as the scene's loader leaves them.
    public static GameObject SceneObject(string name, params Type[] components) => SceneObject(name, null, components);

    // The same, with the scene's own links set up (setUp) before the object wakes.
    public static GameObject SceneObject(string name, Action<GameObject> setUp, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type type in components)
            FillSceneReferences(go.AddComponent(type));
        setUp?.Invoke(go);
        go.SetActive(true);
        return go;
    }
}
