/*
 * Static helpers that activate, deactivate or destroy arrays of Unity objects; each accepts a null
 * array and skips null entries. SetGameobjectsActive only picks ActivateGameobjects or
 * DeactivateGameobjects by its flag. The destroy helpers differ in timing and target: Destroy
 * removes at the end of the current frame, DestroyImmediate removes at once, and the Behaviour
 * overloads remove either the owning GameObject or only the component.
 */
using UnityEngine;

/// <summary>
/// 物体工具类
/// </summary>
public class ObjectUtils
{
    /// <summary>
    /// 激活与失活物体
    /// </summary>
    /// <param name="gameObjects"></param>
    /// <param name="active"></param>
    public static void SetGameobjectsActive(GameObject[] gameObjects, bool active)
    {
        if (active)
        {
            ActivateGameobjects(gameObjects);
        }
        else
        {
            DeactivateGameobjects(gameObjects);
        }
    }

    /// <summary>
    /// 销毁物体
    /// </summary>
    /// <param name="gameObjects"></param>
    public static void DestroyGameobjects(GameObject[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach (GameObject go in gameObjects)
            {
                // Unity's overloaded != also treats already destroyed objects as null, so entries
                // destroyed earlier are skipped rather than destroyed again.
                if (go != null)
                {
                    Object.Destroy(go);
                }
            }
        }
    }
    /// <summary>
    /// 立即销毁物体
    /// </summary>
    /// <param name="gameObjects"></param>
    public static void DestroyGameobjectsImmediately(GameObject[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach (GameObject go in gameObjects)
            {
                if (go != null)
                {
                    // Removes the object within this call rather than at the end of the frame, so
                    // later code in the same frame no longer finds it.
                    Object.DestroyImmediate(go);
                }
            }
        }
    }

    public static void DestroyGameobjects(Behaviour[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach (Behaviour bh in gameObjects)
            {
                if (bh != null)
                {
                    // Destroys the whole GameObject that each Behaviour sits on, unlike
                    // DestroyComponents, which removes only the component.
                    Object.Destroy(bh.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// 销毁组件
    /// </summary>
    /// <param name="components"></param>
    public static void DestroyComponents(Behaviour[] components)
    {
        if (components != null)
        {
            foreach (Behaviour com in components)
            {
                if(com != null)
                {
                    Object.Destroy(com);
                }
            }
        }
    }

    public static void ActivateGameobjects(GameObject[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach(GameObject go in gameObjects)
            {
                if (go != null)
                {
                    go.SetActive(true);
                }
            }
        }
    }

    public static void DeactivateGameobjects(GameObject[] gameObjects)
    {
        if (gameObjects != null)
        {
            foreach(GameObject go in gameObjects)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }
    }
}
