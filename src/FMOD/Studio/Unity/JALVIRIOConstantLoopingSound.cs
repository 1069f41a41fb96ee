using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FMOD.Studio.Unity
{
#if UNITY_EDITOR
    using UnityEditor;

    [CustomEditor(typeof(JALVIRIOConstantLoopingSound))]
    public class JALVIRIOConstantLoopingSoundEditor : Editor
    {
        SerializedProperty m_Soundname;
        SerializedProperty m_Distance;
        SerializedProperty m_Attached;

        void OnEnable()
        {
            m_Soundname = serializedObject.FindProperty("soundName");
            m_Distance = serializedObject.FindProperty("distance");
            m_Attached = serializedObject.FindProperty("attached");
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            JALVIRIOConstantLoopingSound proximityLoop = (JALVIRIOConstantLoopingSound)target;

            string soundNameValue = m_Soundname.stringValue;
            SoundLibrary.SoundSelectionGUI(proximityLoop, ref soundNameValue, "Sound Name");
            m_Soundname.stringValue = soundNameValue;
            EditorGUILayout.PropertyField(m_Distance);
            EditorGUILayout.PropertyField(m_Attached);

            serializedObject.ApplyModifiedProperties();
        }

    }
#endif

    public class JALVIRIOConstantLoopingSound : MonoBehaviour
    {
        public string soundName;
        public float distance = 100f;
        public bool attached;
        
        IEnumerator Start()
        {
            while (GameManager.IsBeneath && ModuleLevelGenerator.GeneratingLevel)
            {
                yield return null;
            }
            JALVIRIOSoundManager.AddProximityLoopSound(this, attached);

            soundName = null;
            Destroy(this);
        }
    }
}
