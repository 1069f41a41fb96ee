/*
 * Shows a bug report panel while the game is paused, sends the typed details to the server after a
 * log marker, and then hides the panel for two minutes. The cooldown end time is static, so a
 * panel enabled again during the cooldown also starts hidden. Update sets visibility each frame
 * from GameManager.Paused and the hiding flag, and clears hiding once the cooldown has passed.
 */
using UnityEngine; // CanvasGroup, LogType
using UnityEngine.UI; // InputField
using Beebyte.Obfuscator; // SkipRename

public class BugReporter : MonoBehaviour
{
    private const int MaxDetailsLength = 4096;
    private const float ReportCooldown = 120f;
    
    public InputField reportDetails;
    
    private CanvasGroup canvasGroup;
    private bool hiding;
    
    /// <summary>
    /// Real time, in seconds since startup, before which the panel stays hidden; -1 until the first
    /// report is sent.
    /// </summary>
    private static float nextActiveTime = -1f;
    
    private void OnEnable()
    {
    	this.canvasGroup = this.GetComponent<CanvasGroup>();
    	
    	// Stay hidden while the cooldown after the last report runs
    	if (nextActiveTime > Time.realtimeSinceStartup)
    	{
    		this.hiding = true;
    		if (this.canvasGroup)
    		{
    			this.canvasGroup.alpha = 0f;
    			this.canvasGroup.interactable = false;
    			this.canvasGroup.blocksRaycasts = false;
    		}
    	}
    }
    
    private void Update()
    {
    	if (this.canvasGroup)
    	{
    		bool paused = GameManager.Paused;
    		if (paused && !this.hiding)
    		{
    			this.canvasGroup.alpha = 1f;
    			this.canvasGroup.interactable = true;
    			this.canvasGroup.blocksRaycasts = true;
    		}
    		else if (!paused || this.hiding)
    		{
    			this.canvasGroup.alpha = 0f;
    			this.canvasGroup.interactable = false;
    			this.canvasGroup.blocksRaycasts = false;
    		}
    		
    		if (this.hiding && nextActiveTime < Time.realtimeSinceStartup)
    		{
    			this.hiding = false;
    			this.canvasGroup.alpha = 1f;
    			this.canvasGroup.interactable = true;
    			this.canvasGroup.blocksRaycasts = true;
    		}
    	}
    }

	[SkipRename]
	public void SubmitBugReport()
    {
        var additionalContext = this.reportDetails.text;

        // Details longer than 4096 characters are cut to the first 4096 before upload.
        if (additionalContext.Length > MaxDetailsLength)
        {
        	additionalContext = additionalContext.Substring(0, MaxDetailsLength);
        }

        SaveManager.AppendLogToFile("***** SENDING BUG REPORT *****", null, LogType.Log, false, true);
        SaveManager.UploadBugReportToServer(additionalContext);

        // Without a CanvasGroup the field is still cleared, but no cooldown starts.
        this.reportDetails.text = "";
        
        if (this.canvasGroup)
        {
        	this.hiding = true;
        	nextActiveTime = Time.realtimeSinceStartup + ReportCooldown;
        	this.canvasGroup.alpha = 0f;
        	this.canvasGroup.interactable = false;
        	this.canvasGroup.blocksRaycasts = false;
        }
    }
}
