/*
 * Holds one pending download: its URL, the callback to call, the outcome fields that the download
 * coroutine fills, and a state that starts as LOADING, the enum's zero value.
 */
using System;

public class NetJob
{
	public enum State : int
	{
		LOADING,
		COMPLETE
	}
	
	public string url = "";

	public string result = "";

	public byte[] resultBytes;

	public UnityEngine.Texture2D resultTexture;

	public State state;

    public bool error;

	public bool downloadingTexture = false;

	/// <summary>
	/// Stored as Delegate so that either handler type fits; the caller casts it back according to
	/// downloadingTexture.
	/// </summary>
	public Delegate callbackFunction;

	public string callbackText = "";

	public NetJob(string url, Delegate callbackFunction)
	{
		this.url = url;
		this.callbackFunction = callbackFunction;
	}

	public NetJob(string url, Delegate callbackFunction, string callbackText)
	{
		this.url = url;
		this.callbackFunction = callbackFunction;
		this.callbackText = callbackText;
	}

	public delegate void ResultHandler(bool success, string result, byte[] resultsBytes, string callbackText);
	public delegate void ResultTextureHandler(bool success, UnityEngine.Texture2D resultTexture, string callbackText);
}
