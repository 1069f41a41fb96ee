/*
 * Starts a private or public server with a fixed name and map. Awake schedules a call to
 * RefreshServerList by name after 1.5 seconds.
 */
using UnityEngine;

public class TestConnection : MonoBehaviour
{
	void Awake()
	{
		Invoke("RefreshServerList", 1.5f);
	}

	public void StartPrivateServer()
	{
		NetworkManager.Instance.StartServer(2, "ArenaMPTestServer", 2, "ArenaMP", 2, null);
	}

	public void StartPublicServer()
	{
		NetworkManager.Instance.StartServer(0, "ArenaMPTestServer", 2, "ArenaMP", 2, null);
	}

	void OnGUI()
	{
		
	}
}
