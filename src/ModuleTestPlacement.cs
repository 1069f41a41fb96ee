/*
 * In Start, chains 20 randomly picked modules. Each module is placed so its first exit lands on
 * the running position, which then moves forward by that module's exit-to-exit offset.
 */
using UnityEngine;

public class ModuleTestPlacement : MonoBehaviour
{
    public Module[] modules;

    private void Start()
    {
        CreateLineOfModules();
    }

    void CreateLineOfModules()
    {
        Vector3 placePosition = new Vector3();
        for (int i = 0; i < 20; i++)
        {
            Module m = modules[Random.Range(0, modules.Length)];
            var go = Instantiate(m.gameObject, placePosition - m.exits[0].position, m.transform.rotation);
            go.name = "Module " + i;
            // An exit at (0,0,0) and one at (0,0,10) move the next placement 10 units along z.
            placePosition += m.exits[1].position - m.exits[0].position;
        }
    }
}
