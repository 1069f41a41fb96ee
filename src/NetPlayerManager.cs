/*
 * Relays the local player's state to other peers and applies each peer's incoming state to that
 * peer's on-screen model. Outgoing transforms are packed by hand into an 18-byte payload with a
 * trailing message-type byte; other outgoing messages go out as typed argument arrays through the
 * TNObject cached in Awake. Each incoming handler identifies the peer through
 * NetworkManager.Instance.CurrentPacketSender, drops packets that carry the local player's ID, and
 * forwards the data to that peer's NetPlayerModel. Models are created on first use from the
 * netPlayer prefab and stored on the NetworkManager.NetPlayer entry; ClearNetPlayerModels destroys
 * them and NewLevel builds them again around level changes. NewLevel reaches the component through
 * the static Instance, so it needs a live NetPlayerManager.
 */
using System;
using UnityEngine;
using TNet;
using Beebyte.Obfuscator;

public class NetPlayerManager : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned once for each remote peer without a model; its root must carry a
    /// NetPlayerModel, because GetPlayerModel uses the GetComponent result without a null check.
    /// </summary>
    public GameObject netPlayer;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; with more than one manager, the last Awake wins.
    /// </summary>
    public static NetPlayerManager Instance;
    private TNObject tnObject;

    void Awake()
    {
        Instance = this;
        // Every TNObjectSendMessage call below routes through this component on the same
        // GameObject.
        tnObject = GetComponent<TNObject>();
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Payload layout: bytes 0-7 compressed position and teleport flag, 8-9 half-float yaw, 10
    /// look-up, 11 stand, 12-13 and 14-15 half-float move axes, 16 in-shop flag, 17 update counter.
    /// DoPlayerSetTransform reads the same offsets, so any change must be made on both sides.
    /// </summary>
    public void SendPlayerTransform(bool reliable, byte updateCounter, Vector3 position, float rotationY, float lookUpAmount, float standAmount, float moveX, float moveZ, bool teleport)
    {
        // Clamped to 0..1, then scaled and truncated by the cast: 0.5 gives 127.5, stored as 127
        // and decoded as 127/255, about 0.498.
        byte standByte = (byte)(Mathf.Clamp01(standAmount) * 255.0f);
        byte lookUpByte = (byte)(Mathf.Clamp01(lookUpAmount)* 255.0f);

        // Half precision is coarse at large values: between 128 and 256 degrees the step is 0.125,
        // so a yaw of 180.06 arrives as 180.
        byte[] rotBytes = BitConverter.GetBytes(Mathf.FloatToHalf(rotationY));
        byte[] moveXBytes = BitConverter.GetBytes(Mathf.FloatToHalf(moveX));
        byte[] moveZBytes = BitConverter.GetBytes(Mathf.FloatToHalf(moveZ));

        byte[] data = new byte[18];
        // The yaw is written at offset 8, so the compressed position has to fit in bytes 0-7.
        PTTRNet.CompressPosition(position, ref data, 0, teleport);
        Array.Copy(rotBytes, 0, data, 8, 2);
        data[10] = lookUpByte;
        data[11] = standByte;
        Array.Copy(moveXBytes, 0, data, 12, 2);
        Array.Copy(moveZBytes, 0, data, 14, 2);
        data[16] = Beneath.InShop ? (byte)1 : (byte)0;
        // A byte counter that wraps after 255; the receiver uses it to discard packets that arrive
        // out of order.
        data[17] = updateCounter;

        // One byte longer than the payload (19 bytes); the message type goes in the last slot,
        // after the payload.
        int dataLen = data.Length + 1;
        byte[] fullBytes = new byte[dataLen];
        Array.Copy(data, fullBytes, data.Length);
        fullBytes[dataLen - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeSetPlayerTransform);

        // The 45 matches the RFC(45) attribute on DoPlayerSetTransform, which decodes this
        // payload.
        NetworkManager.Instance.SendBasicMessage(reliable, NetworkManager.SendTarget.Others, null, fullBytes, 45);
    }

    public void SendPlayerBeneathSync(ushort playerClass, byte gender, byte skinColour, byte randomAppearanceIndex, float health)
    {
        // The array order must match the parameters of PlayerBeneathSync: class, gender, skin
        // colour, appearance index, health.
        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerBeneathSync, new object[] { playerClass, gender, skinColour, randomAppearanceIndex, health});
    }

    public void SendPlayerAction(ushort action, bool onlyToHost = false)
    {
        // With onlyToHost the action goes only to the host; otherwise it goes to the other peers.
        NetworkManager.Instance.TNObjectSendMessage(true, onlyToHost ? NetworkManager.SendTarget.Host : NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerAction, new object[] { action });
    }

    public void SendPlayerActionWithData(ushort action, uint data, bool onlyToHost = false)
    {
        NetworkManager.Instance.TNObjectSendMessage(true, onlyToHost ? NetworkManager.SendTarget.Host : NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerActionWithData, new object[] { action, data });
    }
    public void SendPlayerThrowAction(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, byte weaponType)
    {
        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerThrowAction, new object[] { position, rotation, velocity, angularVelocity, weaponType });
    }

    public void HostForceWeaponToPlayer(uint weaponID, ulong playerID)
    {
        // Only the host sends the assignment; on a client the call logs a warning and sends
        // nothing.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_ForceWeaponToPlayer, new object[] { weaponID, playerID });
        }
        else
        {
            Debug.LogWarning("Client shouldnt get to HostForceWeaponToPlayer");
        }
    }

    public void HideAllOtherPlayers()
    {
        // Walks the first numPlayers slots of connectedPlayers and hides any model it finds; empty
        // slots and entries without a model are skipped.
        int numPlayers = NetworkManager.Instance.numPlayers;
        for (int i = 0; i < numPlayers; i++)
        {
            NetworkManager.NetPlayer sel = NetworkManager.Instance.connectedPlayers[i];
            if (sel != null)
            {
                if (sel.netPlayerModel)
                {
                    sel.netPlayerModel.Hide();
                }
            }
        }
    }

    [TNet.RFC(45), Skip]
    public void DoPlayerSetTransform(byte[] data, int dataLength)
    {
        // The sender comes from the packet's origin, not from the payload.
        ulong playerId = NetworkManager.Instance.CurrentPacketSender.playerID;

        if (playerId != NetworkManager.PlayerID)
        {
            int index;
            // This overload also returns the slot index, which is needed to update
            // ConstantPlayerPositions. Unlike the other overload, it creates a model even while a
            // level is loading.
            NetPlayerModel model = GetPlayerModel(playerId, out index);

            if (model)
            {
                bool teleport;
                Vector3 position = PTTRNet.DecompressPosition(data, 0, out teleport);
                float rotY = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 8));
                float lookUp = data[10] / 255.0f;
                float stand = data[11] / 255.0f;
                float moveX = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 12));
                float moveZ = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 14));
                bool inShop = data[16] == 1;

                byte updateCounter = data[17];

                // Accepts newer counters and wrapped ones. With last = 250, a counter of 3 passes
                // because 3 < 50 (wrap), while 240 fails both tests and is dropped as stale. The
                // same counter twice is dropped. When last is below 200 the threshold is negative,
                // so only larger counters pass.
                if (updateCounter > model.lastUpdateCounter || updateCounter < model.lastUpdateCounter - 200)
                {
                    model.lastUpdateCounter = updateCounter;
                    Quaternion rot = Quaternion.Euler(0.0f, rotY, 0.0f);
                    // SetTransform receives the target pose; only on teleport is the transform
                    // also snapped at once below.
                    model.SetTransform(position, rot, lookUp, stand, moveX, moveZ);
                    model.isInShop = inShop;
                    if(teleport)
                    {
                        model.transform.position = position;
                        model.transform.rotation = rot;
                    }
                
                    // Updated only for accepted packets, at the same slot index GetNetPlayer
                    // returned.
                    NetworkManager.ConstantPlayerPositions[index] = position;
                }
            }
        }
        else
        {
            Debug.LogWarning("Error: DoPlayerSetTransform for this players ID");
        }
    }

    [Skip]
    public void DoPlayerSetItems(byte[] data, int dataLength)
    {
        // Reads bytes 0-7 as a ulong into the sender's beneathItems. It never creates a model, and
        // an unknown sender is ignored without logging.
        ulong playerId = NetworkManager.Instance.CurrentPacketSender.playerID;

        if (playerId != NetworkManager.PlayerID)
        {
            int index;
            NetworkManager.NetPlayer player = NetworkManager.Instance.GetNetPlayer(playerId, out index);
            if(player != null)
            {
                player.beneathItems = BitConverter.ToUInt64(data, 0);
            }
        }
        else
        {
            Debug.LogWarning("Error: DoPlayerSetItems for this players ID");
        }
    }

    [TNet.RFC(49), Skip]
    private void PlayerBeneathSync(ushort playerClass, byte gender, byte skinColour, byte randomAppearanceIndex, float health)
    {
        ulong playerId = NetworkManager.Instance.CurrentPacketSender.playerID;

        if (playerId != NetworkManager.PlayerID)
        {
            // Class and health are stored on the sender's record even during a level load, so
            // GetPlayerModel can apply the class when it creates the model later.
            NetworkManager.Instance.CurrentPacketSender.playerClass = (PTTRPlayer.PlayerClass)playerClass;
            NetworkManager.Instance.CurrentPacketSender.health = health;
            
            // Model work is skipped during loads; GetPlayerModel would only log an error and
            // return null then.
            if (!GameManager.LoadingNewLevel)
            {
                NetPlayerModel model = GetPlayerModel(playerId);

                if (model)
                {
                    // SetBodyMaterial runs only on the first sync or when an appearance field
                    // changed, not on every repeated sync.
                    if (!model.hasCalledSetBodyMaterial || 
                        model.playerClass != (PTTRPlayer.PlayerClass)playerClass ||
                        model.gender != (PTTRPlayer.Gender)gender ||
                        model.skinColour != (PTTRPlayer.SkinColour)skinColour ||
                        model.randomAppearanceIndex != randomAppearanceIndex)
                    {
                        model.playerClass = (PTTRPlayer.PlayerClass)playerClass;
                        model.gender = (PTTRPlayer.Gender)gender;
                        model.skinColour = (PTTRPlayer.SkinColour)skinColour;
                        model.randomAppearanceIndex = randomAppearanceIndex;
                        model.SetBodyMaterial();
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("Error: PlayerBeneathSync for this players ID");
        }
    }


    [TNet.RFC(40), Skip]
    private void DoPlayerAction(ushort action)
    {
        ulong playerId = NetworkManager.Instance.CurrentPacketSender.playerID;

        if (playerId != NetworkManager.PlayerID)
        {
            // The first action from a peer creates that peer's model if it does not exist yet.
            NetPlayerModel model = GetPlayerModel(playerId);

            if (model)
            {
                model.HandleAction(action);
            }
        }
        else
        {
            Debug.LogWarning("Error: DoPlayerAction for this players ID");
        }
    }

    [TNet.RFC(41), Skip]
    private void DoPlayerActionWithData(ushort action, uint data)
    {
        ulong playerId = NetworkManager.Instance.CurrentPacketSender.playerID;

        if (playerId != NetworkManager.PlayerID)
        {
            NetPlayerModel model = GetPlayerModel(playerId);

            if (model)
            {
                model.HandleActionWithData(action, data);
            }
        }
        else
        {
            Debug.LogWarning("Error: DoPlayerActionWithData for this players ID");
        }
    }

    [TNet.RFC(43), Skip]
    private void DoPlayerThrowAction(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, byte weaponType)
    {
        ulong playerId = NetworkManager.Instance.CurrentPacketSender.playerID;

        if (playerId != NetworkManager.PlayerID)
        {
            NetPlayerModel model = GetPlayerModel(playerId);

            if (model)
            {
                model.HandleThrowWeaponAction(position, rotation, velocity, angularVelocity, weaponType);
            }
        }
        else
        {
            Debug.LogWarning("Error: DoPlayerSetTransform for this players ID");
        }
    }

    [TNet.RFC(44), Skip]
    private void DoForceWeaponToPlayer(uint weaponID, ulong playerID)
    {
        // Runs on each receiver of the host's assignment. If someone other than the target holds
        // the weapon, the holder drops it: an enemy, another peer's model, or the local player.
        // Then, if the target ID is nonzero, the weapon is now free and the target is a remote
        // peer, that peer's model picks it up. The local player never picks up here.
        GameObject weaponObject = EntityManager.GetGameObjectFromTNetID(weaponID);
        if (weaponObject != null)
        {
            Weapon weapon = weaponObject.GetComponent<Weapon>();
            if (weapon)
            {
                // Nothing is dropped if the weapon is free or already held by the target.
                if (weapon.characterHolding != null && weapon.characterHolding.GetPlayerID() != playerID)
                {
                    if (!weapon.characterHolding.IsAPlayer())
                    {
                        Debug.Log("DoForceWeaponToPlayer making enemy drop weapon");
                        Enemy enemy = weapon.characterHolding.GetEnemy();
                        if (enemy)
                        {
                            if (weapon.isShield)
                            {
                                enemy.DropShield();
                            }
                            else
                            {
                                enemy.DropWeapon();
                            }
                        }
                    }
                    else if (weapon.characterHolding.GetPlayerID() != NetworkManager.PlayerID)
                    {
                        // A remote holder is cast to NetPlayerModel; any non-enemy holder other
                        // than the local player is taken to be one.
                        Debug.Log("DoForceWeaponToPlayer making other player drop weapon");
                        if (weapon.isShield)
                        {
                            ((NetPlayerModel)weapon.characterHolding).DoDropShield();
                        }
                        else
                        {
                            ((NetPlayerModel)weapon.characterHolding).DoDropWeapon();
                        }
                    }
                    else if (playerID != 0)
                    {
                        // Reached when the local player holds the weapon and another player is the
                        // target. With target ID 0, the local player keeps it.
                        Debug.Log("DoForceWeaponToPlayer making self drop weapon");

                        if (weapon.isShield)
                        {
                            EntityManager.MainPlayer.DropShield(true);
                        }
                        else
                        {
                            EntityManager.MainPlayer.DropWeapon(true);
                        }
                    }
                }

                // characterHolding is read again after the drop calls; the pickup happens only if
                // nothing holds the weapon now.
                if (playerID > 0 && weapon.characterHolding == null)
                {
                    if (playerID != NetworkManager.PlayerID)
                    {
                        NetPlayerModel model = GetPlayerModel(playerID);
                        if (model)
                        {
                            model.PickUpWeapon(weapon);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("No Weapon component on found object on DoForceWeaponToPlayer");
            }
        }
        else
        {
            Debug.LogError("DoForceWeaponToPlayer. Failed to find weapon with ID: " + weaponID);
        }
    }

    /// <summary>
    /// Returns the peer's model and creates it on first use. It returns null for an unknown ID or
    /// while a level is loading, and logs an error in both cases.
    /// </summary>
    NetPlayerModel GetPlayerModel(ulong playerID)
    {
        NetPlayerModel model = null;
        NetworkManager.NetPlayer player = NetworkManager.Instance.GetNetPlayer(playerID);

        if (player != null)
        {
            model = player.netPlayerModel;
            if (model == null)
            {
                if (GameManager.LoadingNewLevel)
                {
                    Debug.LogError("GetPlayerModel shouldn't be called while we're loading a level");
                    return model;
                }

                // Spawned at the origin; transform packets move it into place later.
                GameObject player_go =
                    Instantiate(netPlayer, new Vector3(), Quaternion.identity);

                model = player_go.GetComponent<NetPlayerModel>();
                model.netPlayer = player;
                player.netPlayerModel = model;

                model.SetName(player.playerName);

                // Applies a class stored earlier by PlayerBeneathSync; a zero class is treated as
                // not yet known.
                if (player.playerClass != 0)
                {
                    model.playerClass = player.playerClass;
                    model.SetBodyMaterial();
                }
            }
        }
        else
        {
            Debug.LogError("Invalid Player ID: " + playerID);
        }

        return model;
    }

    /// <summary>
    /// Same lazy creation, but with the slot index as output, no loading guard and no class applied
    /// on creation.
    /// </summary>
    NetPlayerModel GetPlayerModel(ulong playerID, out int index)
    {
        NetPlayerModel model = null;
        NetworkManager.NetPlayer player = NetworkManager.Instance.GetNetPlayer(playerID, out index);

        if (player != null)
        {
            model = player.netPlayerModel;
            if (model == null)
            {
                GameObject player_go =
                    Instantiate(netPlayer, new Vector3(), Quaternion.identity);

                model = player_go.GetComponent<NetPlayerModel>();
                model.netPlayer = player;
                player.netPlayerModel = model;

                model.SetName(player.playerName);
            }
        }
        else
        {
            Debug.LogError("Invalid Player ID: " + playerID);
        }

        return model;
    }

    public bool IsANetPlayerBerserk()
    {
        // Returns true at the first remote peer whose model is in berserk; the local entry is
        // skipped.
        for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
        {
            NetworkManager.NetPlayer sel = NetworkManager.Instance.connectedPlayers[i];
            if (sel != null && !sel.self)
            {
                NetPlayerModel model = sel.netPlayerModel;
                if (model && model.inBerserk)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Destroys every model GameObject and clears the reference, so the next GetPlayerModel call
    /// builds a fresh model. Does nothing if no NetworkManager exists.
    /// </summary>
    public static void ClearNetPlayerModels()
    {
        if (NetworkManager.Instance)
        {
            for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
            {
                NetworkManager.NetPlayer sel = NetworkManager.Instance.connectedPlayers[i];
                if (sel != null)
                {
                    if (sel.netPlayerModel != null)
                    {
                        if (sel.netPlayerModel.gameObject)
                        {
                            // Unity's Destroy takes effect at the end of the frame, but the
                            // reference is cleared at once.
                            Destroy(sel.netPlayerModel.gameObject);
                        }

                        sel.netPlayerModel = null;

                        Debug.Log("Clearing out netPlayerModel for " + sel.playerName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds models for all remote peers ahead of their first packets. It should run after the
    /// loading flag has been cleared; otherwise GetPlayerModel returns null for each peer and logs
    /// an error.
    /// </summary>
    public static void NewLevel()
    {
        if (NetworkManager.Instance)
        {
            for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
            {
                NetworkManager.NetPlayer sel = NetworkManager.Instance.connectedPlayers[i];
                if (sel != null && !sel.self)
                {
                    Instance.GetPlayerModel(sel.playerID);
                }
            }
        }
    }
}
