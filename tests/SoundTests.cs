using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class SoundOcclusionTests
{
    static void Box<T>(string name, Vector3 position, Vector3 size) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<T>();
    }

    static float Occlusion(JALVIRIOSoundSource source)
    {
        Assert.Equal(FMOD.RESULT.OK, source.fmodEventInstance.getParameterByName(JALVIRIOSoundSource.OcclusionParameter, out float value));
        return value;
    }

    // A level with rooms A|B|C in a row joined by portals, the player's listener in A: a sound played through the sound
    // manager reaches the FMOD event with no occlusion in A, some in B and more in C (by hand: 12.5/50 and 32.5/50).
    [Fact]
    public void SoundFromFartherRoomIsMoreOccluded()
    {
        // The rooms are level geometry (absent here): they come with the level's scene, baked by the editor's Calculate
        // into the scene's sound occlusion manager, which copies them in when it wakes; here they come just after the
        // scene's objects woke, so its copy runs once more, and the zones count their baked connections as they would.
        UnityAction<Scene, LoadSceneMode> rooms = (scene, mode) =>
        {
            if (scene.name != "BikerBar")
                return;
            var room = new Vector3(10, 4, 10);
            Box<SoundOcclusionZone>("A", new Vector3(0, 0, 0), room);
            Box<SoundOcclusionZone>("B", new Vector3(10, 0, 0), room);
            Box<SoundOcclusionZone>("C", new Vector3(20, 0, 0), room);
            Box<SoundOcclusionPortal>("AB", new Vector3(5, 0, 0), new Vector3(1, 2, 2));
            Box<SoundOcclusionPortal>("BC", new Vector3(15, 0, 0), new Vector3(1, 2, 2));
            var bake = Object.FindObjectOfType<SoundOcclusionListener>();
            bake.Calculate();
            Object.FindObjectOfType<SoundOcclusionManager>().Awake();
            bake.UpdateAllCounts();
        };
        SceneManager.sceneLoaded += rooms;
        try
        {
            ScenarioJobTests.PlayUntilBegun(ScenarioJobTests.OpenScenarioMenu(0, 0), "BikerBar");
        }
        finally
        {
            SceneManager.sceneLoaded -= rooms;
        }
        var listener = CharacterManager.player.mainCamera.GetComponentInChildren<SoundOcclusionListener>();
        Assert.Same(listener, JALVIRIOSoundManager.SoundOcclusionListener);
        Assert.Equal("A", listener.CurrentSoundOcclusionZone.name);

        var inA = JALVIRIOSoundManager.PlayOneShot("test_01", new Vector3(1, 0, 0), null);
        var inB = JALVIRIOSoundManager.PlayOneShot("test_01", new Vector3(10, 0, 0), null);
        var inC = JALVIRIOSoundManager.PlayOneShot("test_01", new Vector3(20, 0, 0), null);
        EngineLoop.RunFrames(3);

        Assert.Equal(0f, Occlusion(inA));
        Assert.Equal(0.25f, Occlusion(inB), 2);
        Assert.Equal(0.65f, Occlusion(inC), 2);
        Assert.True(Occlusion(inC) > Occlusion(inB));
        Game.ToMainMenu();
    }

    // A one-shot played without occlusion still hands its event the parameters it is given.
    [Fact]
    public void OneShotWithoutOcclusionSetsItsParameters()
    {
        Game.Boot();
        var source = JALVIRIOSoundManager.GetSoundSourceOneShot(out bool valid);
        Assert.True(valid);
        source.Play(SoundLibrary.GetSound("test_01"), Vector3.zero, null, true, new[] { "Flaming" }, new[] { 1f }, soundOcclusion: false);
        Assert.Equal(FMOD.RESULT.OK, source.fmodEventInstance.getParameterByName("Flaming", out float flaming));
        Assert.Equal(1f, flaming);
        source.Destroy();
    }
}
