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
        Managers.AddComponent<TNet.TNObject>();
        foreach (Type type in ManagerTypes)
            Managers.AddComponent(type);
        // The sound library asset, in its plainest form: one entry, on the code's own fallback event.
        var soundLibrary = Managers.AddComponent<SoundLibrary>();
        soundLibrary.sounds = new[] { new SoundLibrary.Sound { soundName = "test_01", fmodEventName = "event:/SFX/Global/test_01" } };
        Managers.GetComponent<JALVIRIOSoundManager>().soundLibrary = soundLibrary;
        foreach (Component c in Managers.GetComponents<Component>())
            FillSceneReferences(c);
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
    // null reference of an engine type gets a blank object in its place. Assets (materials, textures,
    // clips) stay missing.
    public static void FillSceneReferences(Component component)
    {
        if (component.GetType().Assembly == typeof(GameObject).Assembly)
            return;
        for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)))
                    continue;
                if (f.FieldType.Assembly != typeof(GameObject).Assembly || f.GetValue(component) as UnityEngine.Object != null)
                    continue;
                var child = new GameObject(f.Name);
                child.transform.SetParent(component.transform, false);
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(component, child);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                    f.SetValue(component, f.FieldType == typeof(Transform) ? child.transform : child.AddComponent(f.FieldType));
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
                SceneObject("FinalMenu", typeof(FinalMenu), typeof(FinalMenuTransition), typeof(FinalMenuMainMenu));
                break;
            case "LoadingScene":
                SceneObject("LoadingScreen", typeof(LoadingScreen));
                break;
            default:
                SceneObject("AddMissingManagers", typeof(AddMissingManagers));
                break;
        }
    }

    // An object of a scene with the given game components; their engine references are in place
    // before they wake, as the scene's loader leaves them.
    public static GameObject SceneObject(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type type in components)
            FillSceneReferences(go.AddComponent(type));
        go.SetActive(true);
        return go;
    }
}
