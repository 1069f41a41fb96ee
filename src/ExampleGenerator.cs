/*
 * Connects two UI dropdowns to six example renderers for hulls, triangulations and Voronoi
 * diagrams. Start creates three child objects for points, lines and triangles, each with an empty
 * mesh and its own colored material, then gives the same camera and these three objects to every
 * example instance. Picking a category rebuilds the example list and then applies the selection,
 * while picking an example only applies the selection. Each frame, only the 2D hull example
 * receives an update call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelraFen.TriangulationForUnity.Examples;

/*
 * ExampleGenerator - Provides a user interface for testing examples of Hulls, Triangulation, and Voronoi Diagrams in 2D and 3D.
 */

public class ExampleGenerator : MonoBehaviour
{
    /*** Variables & Dropdown Declarations ***/
    private ExampleHull2D exampleHull2D;
    private ExampleHull3D exampleHull3D;
    private ExampleTriangulation2D exampleTriangulation2D;
    private ExampleTriangulation3D exampleTriangulation3D;
    private ExampleVoronoi2D exampleVoronoi2D;
    private ExampleVoronoi3D exampleVoronoi3D;

    // Placeholders for each of the created GameObjects
    private GameObject goPoints; // Parent PointMeshes
    private GameObject goLines; // Parent LineMaterial
    private GameObject goTriangles; // Parent TriangleMaterial

    // Game Start
    private void Start()
    {
        // Initializing Empty GameObjects
        goTriangles = new GameObject("Triangles");
        goPoints = new GameObject("Points");
        goLines = new GameObject("Lines");

        // Finding material / shader reference and setup material for points
        Shader shader = Shader.Find("Custom/CustomShader");
        // Three separate materials are built from one shader so that each of the three objects can
        // carry its own color.
        Material draw_material_point = new Material(shader);
        Material draw_material_lines = new Material(shader);
        Material draw_material_triangle = new Material(shader);
        // Color takes components from 0 to 1, so byte-style values are divided by 255; for
        // example, 137/255 gives about 0.537 red.
        draw_material_point.color = new UnityEngine.Color(137.0f / 255.0f, 4.0f / 255.0f, 0.0f, 1.0f);
        draw_material_lines.color = new UnityEngine.Color(0,  10.0f / 255.0f, 60.0f / 255.0f, 1.0f);
        draw_material_triangle.color = new UnityEngine.Color(99.0f / 255.0f, 206.0f / 255.0f, 118.0f / 255.0f, 1.0f);

        // Adding MeshFilter components so that our mesh won't throw a null exception, as well as Material
        goLines.AddComponent<MeshFilter>().mesh = new Mesh();
        // The renderer draws whatever the examples put into the empty mesh assigned on the line
        // above, using the line color.
        goLines.AddComponent<MeshRenderer>().material = draw_material_lines;

        // Adding second set of MeshFilter and Material, after using the same shader, too, for points
        goPoints.AddComponent<MeshFilter>().mesh = new Mesh();
        goPoints.AddComponent<MeshRenderer>().material = draw_material_point;
        
        // Adding third set for Triangles
        goTriangles.AddComponent<MeshFilter>().mesh = new Mesh();
        goTriangles.AddComponent<MeshRenderer>().material = draw_material_triangle;
        
        // Setting object parents
        goTriangles.transform.parent = gameObject.transform;
        // All three objects are parented to this component's object, so they move with it and are
        // destroyed along with it.
        goPoints.transform.parent = gameObject.transform;
        goLines.transform.parent = gameObject.transform;
        
        // Get category dropdown object and selected example
        Dropdown categoryDropdown = GetDropdown("Categories");
        // Both dropdowns are found by object name; if either name is missing, Find returns null
        // and GetComponent throws a NullReferenceException.
        Dropdown exampleDropdown = GetDropdown("Examples");
        
        // The camera is also found by name, with the same null risk as the dropdowns.
        var cam = GetCamera("Camera");
        // All six examples get the same camera and the same three objects, so they share these
        // objects rather than owning their own.
        exampleHull2D = new ExampleHull2D(cam, goPoints, goLines, goTriangles);
        exampleHull3D = new ExampleHull3D(cam, goPoints, goLines, goTriangles);
        exampleTriangulation2D = new ExampleTriangulation2D(cam, goPoints, goLines, goTriangles);
        exampleTriangulation3D = new ExampleTriangulation3D(cam, goPoints, goLines, goTriangles);
        exampleVoronoi2D = new ExampleVoronoi2D(cam, goPoints, goLines, goTriangles);
        exampleVoronoi3D = new ExampleVoronoi3D(cam, goPoints, goLines, goTriangles);

        // Initialize example objects using the example dropdown lists
        UpdateExampleDropdown(categoryDropdown.captionText.text);
        // The example list is filled before the selection is applied, so the example caption is
        // read from the newly built list.
        UpdateExampleObject(categoryDropdown.captionText.text, exampleDropdown.captionText.text);

        // Add listeners
        categoryDropdown.onValueChanged.AddListener(delegate{
                // The list is rebuilt first for the same reason as in Start, so the example name
                // is taken from the new category's options.
                UpdateExampleDropdown(categoryDropdown.captionText.text);
                UpdateExampleObject(categoryDropdown.captionText.text, exampleDropdown.captionText.text);
            }
        );
        // Changing the example only applies the new selection within the current category and
        // leaves the option list as it is.
        exampleDropdown.onValueChanged.AddListener(delegate{
                UpdateExampleObject(categoryDropdown.captionText.text, exampleDropdown.captionText.text);
            }
        );
    }

    // Game Update
    void Update()
    {
        // Only the 2D hull example is updated each frame; the other five examples get no per-frame
        // call here.
        exampleHull2D.Update();
    }

    public Dropdown GetDropdown(string name) {
        // GameObject.Find matches by name only and returns null when no active object has that
        // name.
        return GameObject.Find(name).GetComponent<Dropdown>();
    }

    public Camera GetCamera(string name) {
        return GameObject.Find(name).GetComponent<Camera>();
    }

    // Update the example object based on what the user has portrayed in the user interface
    public void UpdateExampleObject(string category, string example) {
        // The category strings must exactly match the captions in the Categories dropdown; any
        // other string matches no case and changes nothing.
        switch(category) {
            case "Hull 2D":
                // The example caption is passed on unchanged, so it must match what the example
                // class expects.
                exampleHull2D.SetHullObject2D(example);
                break;
            case "Hull 3D":
                exampleHull3D.SetHullObject3D(example);
                break;
            case "Triangulation 2D":
                exampleTriangulation2D.SetTriangulatedObject2D(example);
                break;
            case "Triangulation 3D":
                exampleTriangulation3D.SetTriangulatedObject3D(example);
                break;
            case "Voronoi Diagram 2D":
                exampleVoronoi2D.SetVoronoiObject2D(example);
                break;
            case "Voronoi Diagram 3D":
                exampleVoronoi3D.SetVoronoiObject3D(example);
                break;
        }
    }

    // Update the dropdown based on what the user has selected
    public void UpdateExampleDropdown(string category) {
        Dropdown exampleDropdown = GetDropdown("Examples");
        // The old options are cleared before new ones are added, so options from the previous
        // category never remain.
        exampleDropdown.ClearOptions();
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

        // These labels must stay in step with the category strings in UpdateExampleObject; an
        // unknown category leaves the dropdown empty.
        switch(category) {
            case "Hull 2D":
                options.Add(new Dropdown.OptionData("Circle"));
                options.Add(new Dropdown.OptionData("Horse"));
                options.Add(new Dropdown.OptionData("Owl"));
                options.Add(new Dropdown.OptionData("Random"));
                break;
            case "Hull 3D":
                options.Add(new Dropdown.OptionData("Cube"));
                options.Add(new Dropdown.OptionData("Sphere"));
                options.Add(new Dropdown.OptionData("Random"));
                break;
            case "Triangulation 2D":
                options.Add(new Dropdown.OptionData("Circle"));
                options.Add(new Dropdown.OptionData("Complex Shape"));
                options.Add(new Dropdown.OptionData("Grid"));
                options.Add(new Dropdown.OptionData("Horse"));
                options.Add(new Dropdown.OptionData("Owl"));
                options.Add(new Dropdown.OptionData("Random"));
                options.Add(new Dropdown.OptionData("Star"));
                break;
            case "Triangulation 3D":
                options.Add(new Dropdown.OptionData("Cube"));
                options.Add(new Dropdown.OptionData("Sphere"));
                options.Add(new Dropdown.OptionData("Random"));
                break;
            case "Voronoi Diagram 2D":
                options.Add(new Dropdown.OptionData("Circle"));
                options.Add(new Dropdown.OptionData("Grid"));
                options.Add(new Dropdown.OptionData("Random"));
                options.Add(new Dropdown.OptionData("Star"));
                break;
            case "Voronoi Diagram 3D":
                // The 3D Voronoi category offers only one choice, so its dropdown always shows
                // Random.
                options.Add(new Dropdown.OptionData("Random"));
                break;
        }

        // All new options are added in one call, after the list has been fully built.
        exampleDropdown.AddOptions(options);
    }
}
