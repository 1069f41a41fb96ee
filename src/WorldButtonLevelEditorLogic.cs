/*
 * Lets a button drive LogicTrigger objects and start combat for listed enemies, with the host
 * deciding for all peers. A press, or a release in non-toggle mode, is applied directly on the
 * host or in single player. Clients send it to the host, which rebroadcasts it to the other peers.
 * Every machine applies the logic change, while only the host starts combat.
 */
using UnityEngine;
using TNet;

public class WorldButtonLevelEditorLogic : WorldButtonAction {

	private bool toggleLogic = true;

	public bool ToggleLogic {
		get { return toggleLogic; }
		// Toggle mode leaves stayPressed false so the button springs back; non-toggle mode keeps
		// it down so a release can send the off state. Init must have run first.
		set {
			worldButton.stayPressed = !value;
			toggleLogic = value;
		}
	}

	public bool setsLogicsToOn = true;
	public LogicTrigger[] logics;
	public Enemy[] enemies;

	private bool canUnpress = true;
	public bool CanUnpress {
		get { return canUnpress; }
		set {
			canUnpress = value;
			worldButton.canUnpress = value;
		}
	}

	private WorldButton worldButton;

	//Network
	private TNObject tnObject;


	private void Awake() {
		tnObject = GetComponent<TNObject>();
	}

	public override void Init(WorldButton worldButton) {
		this.worldButton = worldButton;
	}

	public override bool DoPressAction() {
		if(NetworkManager.IsSinglePlayerOrHost) {
			PlayerTriggeredLogic(NetworkManager.PlayerID, true, true);
		} else {
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_PlayerTriggeredLogic, new object[] { NetworkManager.PlayerID, true, false });
		}
		return true;
	}

	public override void DoUnpressAction() {
		// In toggle mode the automatic release does nothing, so each press toggles the logics only
		// once.
		if(!toggleLogic) {
			if(NetworkManager.IsSinglePlayerOrHost) {
				PlayerTriggeredLogic(NetworkManager.PlayerID, false, true);
			} else {
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_PlayerTriggeredLogic, new object[] { NetworkManager.PlayerID, false, false });
			}
		}
	}

	[RFC(PTTRNet.RFC_PlayerTriggeredLogic)]
	private void PlayerTriggeredLogic(ulong playerID, bool turnOn, bool fromHost) {
		// A client request that reaches the host is reissued as a host call; the original playerID
		// is not passed on.
		if(!fromHost) {
			if(NetworkManager.IsMultiplayerAndHost) {
				PlayerTriggeredLogic(NetworkManager.PlayerID, turnOn, true);
			}
		} else {
			if(NetworkManager.IsMultiplayerAndHost) {
				// The host rebroadcasts with fromHost true, so clients run only the apply step
				// below.
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerTriggeredLogic, new object[] { NetworkManager.PlayerID, turnOn, true });
			}

			if(logics != null) {
				for(int i = 0, c = logics.Length; i < c; ++i) {
					if(logics[i]) {
						// For example, with setsLogicsToOn false, a press sets the logics off and
						// a release sets them on.
						if(toggleLogic)
							logics[i].Toggle();
						else if(turnOn)
							logics[i].Set(setsLogicsToOn);
						else
							logics[i].Set(!setsLogicsToOn);
					}
				}
			}

			if(NetworkManager.IsSinglePlayerOrHost && enemies != null) {
				int numEnemies = enemies.Length;
				if(numEnemies > 0) {
					EntityManager.StartCombat();
					for(int i = 0; i < numEnemies; i++) {
						if(enemies[i] != null) {
							enemies[i].StartCombat(0.3f, true, 15);
						}
					}
				}
			}
		}
	}
}
