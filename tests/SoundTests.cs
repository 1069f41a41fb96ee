using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SoundOcclusionTests
{
    static GameObject Box<T>(List<GameObject> made, string name, Vector3 position, Vector3 size) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<T>();
        made.Add(go);
        return go;
    }

    static float Occlusion(JALVIRIOSoundSource source)
    {
        Assert.Equal(FMOD.RESULT.OK, source.fmodEventInstance.getParameterByName(JALVIRIOSoundSource.OcclusionParameter, out float value));
        return value;
    }

    // Rooms A|B|C in a row joined by portals, the listener in A: a sound played through the sound manager reaches
    // the FMOD event with no occlusion in A, some in B and more in C (by hand: 12.5/50 and 32.5/50).
    [Fact]
    public void SoundFromFartherRoomIsMoreOccluded()
    {
        Game.ToMainMenu();
        var oldListener = JALVIRIOSoundManager.SoundOcclusionListener;
        var made = new List<GameObject>();
        try
        {
            var room = new Vector3(10, 4, 10);
            Box<SoundOcclusionZone>(made, "A", new Vector3(0, 0, 0), room);
            Box<SoundOcclusionZone>(made, "B", new Vector3(10, 0, 0), room);
            Box<SoundOcclusionZone>(made, "C", new Vector3(20, 0, 0), room);
            Box<SoundOcclusionPortal>(made, "AB", new Vector3(5, 0, 0), new Vector3(1, 2, 2));
            Box<SoundOcclusionPortal>(made, "BC", new Vector3(15, 0, 0), new Vector3(1, 2, 2));
            var manager = new GameObject("SoundOcclusionManager");
            made.Add(manager);
            var som = manager.AddComponent<SoundOcclusionManager>();
            var listenerObject = new GameObject("Listener");
            made.Add(listenerObject);
            var listener = listenerObject.AddComponent<SoundOcclusionListener>();

            // The game's own bake links zones and portals and builds the paths; the level load copies it in.
            listener.Calculate();
            som.Awake();
            listener.UpdateAllCounts();
            EngineLoop.RunFrames(2);
            Assert.Equal("A", listener.CurrentSoundOcclusionZone.name);

            var inA = JALVIRIOSoundManager.PlayOneShot("test_01", new Vector3(1, 0, 0), null);
            var inB = JALVIRIOSoundManager.PlayOneShot("test_01", new Vector3(10, 0, 0), null);
            var inC = JALVIRIOSoundManager.PlayOneShot("test_01", new Vector3(20, 0, 0), null);
            EngineLoop.RunFrames(3);

            Assert.Equal(0f, Occlusion(inA));
            Assert.Equal(0.25f, Occlusion(inB), 2);
            Assert.Equal(0.65f, Occlusion(inC), 2);
            Assert.True(Occlusion(inC) > Occlusion(inB));
        }
        finally
        {
            foreach (var go in made)
                Object.Destroy(go);
            SoundOcclusionManager.NewLevel();
            JALVIRIO.SoundOcclusionPathfinder.ClearGlobals();
            EngineLoop.RunFrames(2);
            JALVIRIOSoundManager.SoundOcclusionListener = oldListener;
        }
    }
}
