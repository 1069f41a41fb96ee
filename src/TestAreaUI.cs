/*
 * Builds a menu with one copy of buttonTemplate per child of testParent, each labelled with the
 * child's name. Clicking one activates that child and hides the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestAreaUI : MonoBehaviour
{
    public GameObject buttonTemplate;
    public Transform testParent;

    private GameObject[] tests;

    void Awake()
    {
        int count = testParent.childCount;

        tests = new GameObject[count];

        for(int i = 0; i < count; ++i)
        {
            Transform test = testParent.GetChild(i);

            if(test)
            {
                string name = test.name;
                tests[i] = test.gameObject;

                GameObject buttonObj = Instantiate(buttonTemplate, buttonTemplate.transform.parent);
                buttonObj.GetComponentInChildren<Text>().text = name;

                // Make a fresh copy on each pass, because the lambda would otherwise capture the
                // shared loop variable and every button would get the final value.
                int index = i;
                buttonObj.GetComponentInChildren<Button>().onClick.AddListener(() => ButtonClicked(index));
            }
        }

        // With fewer than 100000 children this index fails the bounds check in ButtonClicked, so
        // the template button just closes the menu.
        buttonTemplate.GetComponentInChildren<Button>().onClick.AddListener(() => ButtonClicked(100000));
    }

	void Start ()
    {
    }
	
	void Update ()
    {
        GameManager.InMenu = true;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void ButtonClicked(int buttonIndex)
    {
        if (!GameManager.Paused)
            GameManager.InMenu = false;

        if (buttonIndex < tests.Length)
        {
            Debug.Log("Loading test: " + tests[buttonIndex]);
            tests[buttonIndex].SetActive(true);
        }

        gameObject.SetActive(false);
    }
}
