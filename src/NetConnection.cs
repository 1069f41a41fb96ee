/*
 * Runs HTTP downloads as NetJob objects and hands their results back on the main loop. LoadURL or
 * LoadTexture adds a job to the shared list and starts a coroutine. The coroutine waits on a WWW
 * request, fills in the result or the error text, and marks the job COMPLETE. Update then invokes
 * the job's callback, releases the downloaded data and removes the job. TestConnection is a
 * callback that re-requests connectionTestURL after failures until the retry limit is reached.
 * Instance is found lazily, set again in Awake and cleared in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

public class NetConnection : MonoBehaviour
{
	public enum State : int
	{
		CONNECTING,
		CONNECTED,
		FAILED
	}

	private static NetConnection _singleton;
	public static NetConnection Instance
	{
		get
		{
			if(_singleton == null)
			{
				_singleton = FindObjectOfType(typeof(NetConnection)) as NetConnection;
			}	
			return _singleton;
		}
	}

	void Awake()
	{
		_singleton = this;
	}

	void OnDestroy()
	{
		_singleton = null;
	}

	public string connectionTestURL = "http://google.com";
	public int numConnectionRetries = 2;

	public float timeUntilConnectionTest = 0.0f;
	private float tryConnectInSecs = 45.0f;

	private State state;
	private int connectionRetries = 0;

	private List<NetJob> jobs = new List<NetJob>();

	private int numJobsRunning = 0;

	public object responder;

	private object returnedString;

	void Update()
	{
		for(int i = 0; i < jobs.Count; i++)
		{
			NetJob job = jobs[i];
			if(job.state == NetJob.State.COMPLETE)
			{
				if(job.callbackFunction != null)
				{
					if(!job.downloadingTexture)
						((NetJob.ResultHandler)job.callbackFunction)(!job.error, job.result, job.resultBytes, job.callbackText);
					else
						((NetJob.ResultTextureHandler)job.callbackFunction)(!job.error, job.resultTexture, job.callbackText);
				}
				job.resultBytes = null;
				job.resultTexture = null;
				jobs.Remove(job);
				// Removing the job shifts later entries down by one, so the index steps back to
				// avoid skipping the next job.
				i--;
			}
		}
	}

	[SkipRename]
	void TestConnection(bool success, string resultText, byte[] resultBytes, string callbackText)
	{
		// Call back from a connection test
		if(!success)
		{
			state = State.CONNECTING;
			connectionRetries++;
			// With numConnectionRetries = 2, the first and second failures each trigger a retry.
			// The third failure sets FAILED and resets the counter to zero.
			if(connectionRetries <= numConnectionRetries)
			{
				LoadURL(connectionTestURL, new NetJob.ResultHandler(TestConnection));
			}
			else
			{
				state = State.FAILED;
				connectionRetries = 0;
				tryConnectInSecs = timeUntilConnectionTest;
			}
		}
		else // connection was good -> stop checking
		{
			state = State.CONNECTED;
		}
	}
	
	public void LoadURL(string url)
	{
		LoadURL(url, null, "");
	}

	public void LoadURL(string url, NetJob.ResultHandler resultHandlerCallback)
	{
		LoadURL(url, resultHandlerCallback, "");
	}
	public void LoadURL(string url, NetJob.ResultHandler resultHandlerCallback, string callbackText)
	{
		NetJob job = new NetJob(url, resultHandlerCallback, callbackText);
		
		jobs.Add(job);
		StartCoroutine(StartJob(job));
	}

	public void LoadTexture(string url, NetJob.ResultTextureHandler resultHandlerCallback, string callbackText)
	{
		NetJob job = new NetJob(url, resultHandlerCallback, callbackText);
		job.downloadingTexture = true;

		jobs.Add(job);
		StartCoroutine(StartJob(job));
	}

	IEnumerator StartJob(NetJob job)
	{
		numJobsRunning++;
		
		WWW www = new WWW(job.url);
		yield return www;
		
		if(www.error != null)
		{
			job.error = true;
			job.result = www.error;
		}
		else
		{
			job.error = false;
			if(job.downloadingTexture)
			{
				// The 2x2 texture is only a starting size; LoadImageIntoTexture replaces its size
				// and contents with the downloaded image.
				Texture2D img = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				www.LoadImageIntoTexture(img);
				job.resultTexture = img;
			}
			else
			{
				job.result = www.text;
				job.resultBytes = www.bytes;
			}
		}
		// Marking the job COMPLETE is the last step, so Update never sees a job whose result
		// fields are still being written.
		job.state = NetJob.State.COMPLETE;
	}
	
	public void PrintWWWTxt(bool success, string resultText, string callbackText)
	{
		if(success)
		{
			Debug.Log(resultText);
		}
		else
		{
			Debug.Log("WWW Error: " + resultText);
		}
	}
	
	void CallURLFlash(string url)
	{
		
	}
	
	void URLDownloadComplete(object o)
	{
		
	}
	
	void SetResponder(object o)
	{
		
	}
	
	public void CallFlashFunction(string function, string parameter)
	{

	}
}
