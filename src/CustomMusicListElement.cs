/*
 * One row of a custom music list: it shows a filename and toggles play/stop and add/remove button
 * pairs, sending each click with its stored index to the CustomMusicMenu found in the scene. Awake
 * blanks the row, Set fills it for a track, and SetAdd, SetIsPlaying and SetNotPlaying switch
 * which button of a pair is visible.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CustomMusicListElement : MonoBehaviour
{
	public Text filename;
	
	public GameObject playButton;
	public GameObject stopButton;
	public GameObject addButton;
	public GameObject minusButton;

	/// <summary>
	/// Set by Set and passed unchanged to every CustomMusicMenu call from this row.
	/// </summary>
	public int index;
	void Awake()
	{
		Clear();
	}

	void Start()
	{
		// Assigning a new event drops any listeners set in the Inspector, so only the handlers
		// added here run.
		playButton.GetComponent<Button>().onClick  = new UnityEngine.UI.Button.ButtonClickedEvent();
		playButton.GetComponent<Button>().onClick.AddListener(() => { PlayButton(); });
		
		stopButton.GetComponent<Button>().onClick  = new UnityEngine.UI.Button.ButtonClickedEvent();
		stopButton.GetComponent<Button>().onClick.AddListener(() => { StopButton(); });

		addButton.GetComponent<Button>().onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
		addButton.GetComponent<Button>().onClick.AddListener(() => { AddButton(); });
		
		minusButton.GetComponent<Button>().onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
		minusButton.GetComponent<Button>().onClick.AddListener(() => { RemoveButton(); });
	}

	public void Clear()
	{
		filename.text = "";
		
		playButton.SetActive(false);
		stopButton.SetActive(false);
		
		addButton.SetActive(false);
		minusButton.SetActive(false);
	}

	/// <summary>
	/// Set always shows the minus button; a row meant for adding needs SetAdd afterwards.
	/// </summary>
	public void Set(int index, string name)
	{
		filename.text = name;
		this.index = index;
		
		playButton.SetActive(true);
		stopButton.SetActive(false);
		addButton.SetActive(false);
		minusButton.SetActive(true);
	}

	public void SetIsPlaying()
	{
		playButton.SetActive(false);
		stopButton.SetActive(true);
	}

	public void SetNotPlaying()
	{
		playButton.SetActive(true);
		stopButton.SetActive(false);
	}

	public void SetAdd()
	{
		addButton.SetActive(true);
		minusButton.SetActive(false);
	}

	[SkipRename]
	public void PlayButton()
	{
		// FindObjectOfType searches the scene on every click; this row's buttons flip to stop
		// without touching other rows.
		FindObjectOfType<CustomMusicMenu>().PlayMusic(index);
		playButton.SetActive(false);
		stopButton.SetActive(true);
	}

	[SkipRename]
	public void StopButton()
	{
		FindObjectOfType<CustomMusicMenu>().StopMusic();
		playButton.SetActive(true);
		stopButton.SetActive(false);
	}

	
	[SkipRename]
	public void AddButton()
	{
		// Only the add and minus buttons call into the menu; their visibility is left to SetAdd or
		// Set.
		FindObjectOfType<CustomMusicMenu>().AddMusic(index);
	}

	
	[SkipRename]
	public void RemoveButton()
	{
		FindObjectOfType<CustomMusicMenu>().RemoveMusic(index);
	}
}
