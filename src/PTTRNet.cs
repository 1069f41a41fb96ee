/*
 * Builds small network packets in shared static byte arrays and holds the numeric codes for
 * message types, RFCs, enemy RFCs and instantiation. Each packet helper writes its payload first
 * and puts the message type last, after passing it through
 * NetworkManager.InsertLevelPacketIDIntoUpperBit. The helper then returns the cached array for
 * that size, so the next call that uses the same size overwrites the result; callers must send or
 * copy it before building another packet of that size. The scene checks compare a packet's level
 * ID with NetworkManager.CurrentLevelPacketID. CompressPosition and DecompressPosition pack a
 * Vector3 into 8 bytes as coarse grid cells plus 16-bit fine offsets.
 */
using System;
using UnityEngine;

public class PTTRNet
{
	/// <summary>
	/// Returns true for every byte except the six listed types, including values with no constant.
	/// For example, MessageTypeEnemySync (3) gives true and MessageTypeLevelLoad (8) gives false.
	/// </summary>
	public static bool IsPacketSceneSpecific(byte messageType)
	{
		return messageType != PTTRNet.MessageTypeTNObjectRFC && messageType != PTTRNet.MessageTypeLevelLoad && messageType != PTTRNet.MessageTypeDisconnect && messageType != PTTRNet.MessageTypeBeneathLoad && messageType != PTTRNet.MessageTypeBeneathNewRun && messageType != PTTRNet.MessageTypeHandshake;
	}

	/// <summary>
	/// Maps a length to one of the shared cache arrays, so no new array is allocated. Only lengths
	/// 1, 2, 4, 5 and 12 have their own branch. When zero is true, the chosen array is cleared
	/// before it is returned; otherwise it still holds whatever the last user wrote.
	/// </summary>
	public static byte[] GetCachedByteArray(int length, bool zero = false)
	{
		if (length == 1)
		{
			bool clearCache = zero;
			if (clearCache)
			{
				PTTRNet.Cache1ByteArray[0] = 0;
			}
			return PTTRNet.Cache1ByteArray;
		}
		// This is the same array that OneByteArray fills, so data from an earlier packet stays in
		// it unless zero is set.
		if (length == 2)
		{
			bool clearCache = zero;
			if (clearCache)
			{
				PTTRNet.Cache2ByteArray[0] = 0;
				PTTRNet.Cache2ByteArray[1] = 0;
			}
			return PTTRNet.Cache2ByteArray;
		}
		if (length == 4)
		{
			bool clearCache = zero;
			if (clearCache)
			{
				PTTRNet.Cache4ByteArray[0] = 0;
				PTTRNet.Cache4ByteArray[1] = 0;
				PTTRNet.Cache4ByteArray[2] = 0;
				PTTRNet.Cache4ByteArray[3] = 0;
			}
			return PTTRNet.Cache4ByteArray;
		}
		// This array is shared with FloatByteArray and UIntByteArray.
		if (length == 5)
		{
			bool clearCache = zero;
			if (clearCache)
			{
				PTTRNet.Cache5ByteArray[0] = 0;
				PTTRNet.Cache5ByteArray[1] = 0;
				PTTRNet.Cache5ByteArray[2] = 0;
				PTTRNet.Cache5ByteArray[3] = 0;
				PTTRNet.Cache5ByteArray[4] = 0;
			}
			return PTTRNet.Cache5ByteArray;
		}
		if (length == 12)
		{
			bool clearCache = zero;
			if (clearCache)
			{
				for (int i = 0; i < 12; i++)
				{
					PTTRNet.Cache12ByteArray[i] = 0;
				}
			}
			return PTTRNet.Cache12ByteArray;
		}
		// Any other length lands here, including 0, negative values, and sizes such as 3, 7 or 13
		// that do have caches, and it gets the 1-byte array back. Callers must check Length if
		// they depend on the size.
		bool clearFallback = zero;
		if (clearFallback)
		{
			PTTRNet.Cache1ByteArray[0] = 0;
		}
		return PTTRNet.Cache1ByteArray;
	}

	/// <summary>
	/// Builds a packet with no payload: the only byte is the processed message type.
	/// </summary>
	public static byte[] ZeroByteArray(byte messageType)
	{
		PTTRNet.Cache1ByteArray[0] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache1ByteArray;
	}

	/// <summary>
	/// Layout is [data, type], and the array is shared with GetCachedByteArray(2).
	/// </summary>
	public static byte[] OneByteArray(byte data, byte messageType)
	{
		PTTRNet.Cache2ByteArray[0] = data;
		PTTRNet.Cache2ByteArray[1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache2ByteArray;
	}

	/// <summary>
	/// Layout is [data0, data1, type]. Both TwoByteArray overloads write the same 3-byte cache.
	/// </summary>
	public static byte[] TwoByteArray(byte data0, byte data1, byte messageType)
	{
		PTTRNet.Cache3ByteArray[0] = data0;
		PTTRNet.Cache3ByteArray[1] = data1;
		PTTRNet.Cache3ByteArray[2] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache3ByteArray;
	}

	/// <summary>
	/// BitConverter uses the machine's byte order. On a little-endian machine, 300 (0x012C) gives
	/// [0x2C, 0x01, type], and the reader must decode with the same order.
	/// </summary>
	public static byte[] TwoByteArray(short shortVal, byte messageType)
	{
		byte[] bytes = BitConverter.GetBytes(shortVal);
		PTTRNet.Cache3ByteArray[0] = bytes[0];
		PTTRNet.Cache3ByteArray[1] = bytes[1];
		PTTRNet.Cache3ByteArray[2] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache3ByteArray;
	}

	/// <summary>
	/// The four bytes of the float come first and the type byte sits at index 4. This shares
	/// Cache5ByteArray with UIntByteArray and GetCachedByteArray(5), so calling one of them
	/// invalidates the array returned by the others.
	/// </summary>
	public static byte[] FloatByteArray(float floatVal, byte messageType)
	{
		byte[] bytes = BitConverter.GetBytes(floatVal);
		PTTRNet.Cache5ByteArray[0] = bytes[0];
		PTTRNet.Cache5ByteArray[1] = bytes[1];
		PTTRNet.Cache5ByteArray[2] = bytes[2];
		PTTRNet.Cache5ByteArray[3] = bytes[3];
		PTTRNet.Cache5ByteArray[4] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache5ByteArray;
	}

	/// <summary>
	/// Same layout as FloatByteArray: four bytes of the uint in machine order, then the type at
	/// index 4.
	/// </summary>
	public static byte[] UIntByteArray(uint uintVal, byte messageType)
	{
		byte[] bytes = BitConverter.GetBytes(uintVal);
		PTTRNet.Cache5ByteArray[0] = bytes[0];
		PTTRNet.Cache5ByteArray[1] = bytes[1];
		PTTRNet.Cache5ByteArray[2] = bytes[2];
		PTTRNet.Cache5ByteArray[3] = bytes[3];
		PTTRNet.Cache5ByteArray[4] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache5ByteArray;
	}

	/// <summary>
	/// Position goes in bytes 0–5 and rotation in bytes 6–11, both via JALVIRIOCompression, with
	/// the type at 12. Rotation is sent as Unity eulerAngles (degrees, each 0–360), so the receiver
	/// must rebuild the quaternion from those three angles.
	/// </summary>
	public static byte[] PosRotByteArray(Vector3 position, Quaternion rotation, byte messageType)
	{
		JALVIRIOCompression.CompressVector3To6Bytes(position, ref PTTRNet.Cache13ByteArray, 0);
		JALVIRIOCompression.CompressVector3To6Bytes(rotation.eulerAngles, ref PTTRNet.Cache13ByteArray, 6);
		PTTRNet.Cache13ByteArray[12] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache13ByteArray;
	}

	/// <summary>
	/// Same as the other overload, but every field moves one byte right to make room for the prefix
	/// at index 0, and the type ends up at 13.
	/// </summary>
	public static byte[] PosRotByteArray(byte prefix, Vector3 position, Quaternion rotation, byte messageType)
	{
		PTTRNet.Cache14ByteArray[0] = prefix;
		JALVIRIOCompression.CompressVector3To6Bytes(position, ref PTTRNet.Cache14ByteArray, 1);
		JALVIRIOCompression.CompressVector3To6Bytes(rotation.eulerAngles, ref PTTRNet.Cache14ByteArray, 7);
		PTTRNet.Cache14ByteArray[13] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache14ByteArray;
	}

	/// <summary>
	/// Six compressed position bytes, then the type at index 6.
	/// </summary>
	public static byte[] PosByteArray(Vector3 position, byte messageType)
	{
		JALVIRIOCompression.CompressVector3To6Bytes(position, ref PTTRNet.Cache7ByteArray, 0);
		PTTRNet.Cache7ByteArray[6] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache7ByteArray;
	}

	/// <summary>
	/// Prefix at index 0, position in bytes 1–6, type at index 7.
	/// </summary>
	public static byte[] PosByteArray(byte prefix, Vector3 position, byte messageType)
	{
		PTTRNet.Cache8ByteArray[0] = prefix;
		JALVIRIOCompression.CompressVector3To6Bytes(position, ref PTTRNet.Cache8ByteArray, 1);
		PTTRNet.Cache8ByteArray[7] = NetworkManager.InsertLevelPacketIDIntoUpperBit(messageType);
		return PTTRNet.Cache8ByteArray;
	}

	/// <summary>
	/// Codes of 200 and above (ping, handshake, chat, instantiate, load level and the transfers)
	/// pass whatever their level ID. Lower codes pass only when the level ID matches. For example,
	/// RFC_SyncRigidbody (50) with a level ID from a previous scene is rejected, while
	/// RFC_LoadLevel (230) is accepted.
	/// </summary>
	public static bool PacketAllowedThisSceneID(byte packetRFC, uint packetLevelID)
	{
		return packetRFC >= 200 || packetLevelID == NetworkManager.CurrentLevelPacketID;
	}

	public static bool IsThisSceneID(uint packetLevelID)
	{
		return packetLevelID == NetworkManager.CurrentLevelPacketID;
	}

	/// <summary>
	/// Writes 8 bytes starting at offset, so bytes must have at least offset + 8 elements. The axes
	/// are shifted and clamped to x and z in [-4000, 4000] and y in [-2000, 2000]. Each axis is
	/// split into a 5-bit cell (256 units for x and z, 128 for y) and a 16-bit remainder. The step
	/// is 0.004 for x and z and 0.002 for y, so the largest remainder packs to about 64000, which
	/// fits in a ushort. The zone word holds x in bits 0–4, y in bits 5–9, z in bits 10–14 and the
	/// extra flag in bit 15.
	/// </summary>
	public static void CompressPosition(Vector3 position, ref byte[] bytes, int offset, bool extraBool)
	{
		float shiftedX = Mathf.Clamp(position.x + 4000f, 0f, 8000f);
		float shiftedY = Mathf.Clamp(position.y + 2000f, 0f, 4000f);
		float shiftedZ = Mathf.Clamp(position.z + 4000f, 0f, 8000f);
		// A clamped 8000 gives cell 31 (8000 / 256 = 31.25), so five bits are enough; y gives 4000
		// / 128, which is also 31.
		byte cellX = (byte)Mathf.FloorToInt(shiftedX / 256f);
		byte cellY = (byte)Mathf.FloorToInt(shiftedY / 128f);
		byte cellZ = (byte)Mathf.FloorToInt(shiftedZ / 256f);
		// Worked example for (10, 5, -100): the shifted values are 4010, 2005 and 3900, each cell
		// is 15, and the zone is 15<<10 | 15<<5 | 15 = 15855.
		ushort zoneWord = (ushort)(cellZ << 10 | cellY << 5 | cellX);
		bool setExtraBit = extraBool;
		if (setExtraBit)
		{
			zoneWord |= 32768;
		}
		// The cells are subtracted only after the zone word is built from them. Continuing the
		// example, the remainders are 170, 85 and 60, which pack to 42500, 42500 and 15000.
		shiftedX -= cellX * 256;
		shiftedY -= cellY * 128;
		float remainderZ = shiftedZ - cellZ * 256;
		ushort packedX = (ushort)Mathf.RoundToInt(shiftedX / 0.004f);
		ushort packedY = (ushort)Mathf.RoundToInt(shiftedY / 0.002f);
		ushort packedZ = (ushort)Mathf.RoundToInt(remainderZ / 0.004f);
		// Each word is written in BitConverter's machine byte order, in the order zone, x, y, z.
		// DecompressPosition reads the same offsets back.
		Array.Copy(BitConverter.GetBytes(zoneWord), 0, bytes, offset, 2);
		Array.Copy(BitConverter.GetBytes(packedX), 0, bytes, offset + 2, 2);
		Array.Copy(BitConverter.GetBytes(packedY), 0, bytes, offset + 4, 2);
		Array.Copy(BitConverter.GetBytes(packedZ), 0, bytes, offset + 6, 2);
	}

	/// <summary>
	/// Uses the same arithmetic as CompressPosition but returns the four words through out
	/// parameters and writes no buffer. The two methods must be changed together or the values will
	/// stop matching.
	/// </summary>
	public static void CheckCompressPosition(Vector3 position, bool extraBool, out ushort zone, out ushort xPack, out ushort yPack, out ushort zPack)
	{
		float shiftedX = Mathf.Clamp(position.x + 4000f, 0f, 8000f);
		float shiftedY = Mathf.Clamp(position.y + 2000f, 0f, 4000f);
		float shiftedZ = Mathf.Clamp(position.z + 4000f, 0f, 8000f);
		byte cellX = (byte)Mathf.FloorToInt(shiftedX / 256f);
		byte cellY = (byte)Mathf.FloorToInt(shiftedY / 128f);
		byte cellZ = (byte)Mathf.FloorToInt(shiftedZ / 256f);
		zone = (ushort)(cellZ << 10 | cellY << 5 | cellX);
		bool setExtraBit = extraBool;
		if (setExtraBit)
		{
			zone |= 32768;
		}
		shiftedX -= cellX * 256;
		shiftedY -= cellY * 128;
		shiftedZ -= cellZ * 256;
		xPack = (ushort)Mathf.RoundToInt(shiftedX / 0.004f);
		yPack = (ushort)Mathf.RoundToInt(shiftedY / 0.002f);
		zPack = (ushort)Mathf.RoundToInt(shiftedZ / 0.004f);
	}

	/// <summary>
	/// Reverses CompressPosition. Bits 0–4, 5–9 and 10–14 give the cells, and bit 15 gives
	/// extraBool. The example words 15855, 42500, 42500 and 15000 decode to (10, 5, -100).
	/// Round-trip error is at most half a step, so 0.002 on x and z and 0.001 on y, plus float
	/// rounding. Inputs that were outside the range come back clamped; for example, x = 5000
	/// returns 4000.
	/// </summary>
	public static Vector3 DecompressPosition(byte[] bytes, int offset, out bool extraBool)
	{
		ushort zoneWord = BitConverter.ToUInt16(bytes, offset);
		ushort packedX = BitConverter.ToUInt16(bytes, offset + 2);
		ushort packedY = BitConverter.ToUInt16(bytes, offset + 4);
		ushort packedZ = BitConverter.ToUInt16(bytes, offset + 6);
		byte cellX = (byte)(zoneWord & 31);
		byte cellY = (byte)(zoneWord >> 5 & 31);
		byte cellZ = (byte)(zoneWord >> 10 & 31);
		extraBool = (zoneWord & 32768) == 32768;
		float fineX = packedX * 0.004f;
		float shiftedY = packedY * 0.002f;
		float shiftedZ = packedZ * 0.004f;
		// The fine offset is added to the cell base before the -4000 shift is removed.
		float shiftedX = fineX + cellX * 256;
		shiftedY += cellY * 128;
		shiftedZ += cellZ * 256;
		return new Vector3(shiftedX - 4000f, shiftedY - 2000f, shiftedZ - 4000f);
	}

	/// <summary>
	/// Plain constant; nothing in this class reads it.
	/// </summary>
	public const int MaxPlayers = 4;

	/// <summary>
	/// Message type codes run from 0 to 58 and are passed as messageType to the packet helpers.
	/// They form a separate numbering from the RFC_ codes, so 40 is both
	/// MessageTypeLaserKatanaRoutine and RFC_PlayerAction.
	/// </summary>
	public const byte MessageTypeNothing = 0;

	/// <summary>
	/// The listed types are the ones IsPacketSceneSpecific reports as not tied to a scene.
	/// </summary>
	public const byte MessageTypeTNObjectRFC = 1;

	public const byte MessageTypeTNObjectRFCCompressed = 2;

	public const byte MessageTypeEnemySync = 3;

	public const byte MessageTypeSetPlayerTransform = 4;

	public const byte MessageTypeSyncEntityEffect = 5;

	public const byte MessageTypeInstantiate = 6;

	public const byte MessageTypeLevelComplete = 7;

	public const byte MessageTypeLevelLoad = 8;

	public const byte MessageTypeDisconnect = 9;

	public const byte MessageTypeEnemyMove = 10;

	public const byte MessageTypeEnemyMoveAck = 11;

	public const byte MessageTypeUGCStateChange = 12;

	public const byte MessageTypeBeneathLoad = 13;

	public const byte MessageTypeBeneathItems = 14;

	public const byte MessageTypeBeneathRemoveCrystal = 15;

	public const byte MessageTypeBeneathSync = 16;

	public const byte MessageTypeBeneathRunStartRequest = 17;

	public const byte MessageTypeBeneathCreateChest = 18;

	public const byte MessageTypeBeneathCreatePursuerPortal = 19;

	public const byte MessageTypeGeneralExplosionFromClient = 20;

	public const byte MessageTypeSpawnBodyguard = 21;

	public const byte MessageTypeSpawnBodyguard2 = 22;

	public const byte MessageTypeJerkUpdate = 23;

	public const byte MessageTypeDestroyEnemies = 24;

	public const byte MessageTypeBossHealth = 25;

	public const byte MessageTypeCharacterShoot = 26;

	public const byte MessageTypeCharacterShootSeeker = 27;

	public const byte MessageTypeCharacterShootArc = 28;

	public const byte MessageTypeSeekerBulletDestroy = 29;

	public const byte MessageTypeClientResurrect = 30;

	public const byte MessageTypeChallengeAirlockTrigger = 31;

	public const byte MessageTypeBossRoomEntranceTrigger = 32;

	public const byte MessageTypeCaptiveAirlockTrigger = 33;

	public const byte MessageTypeIslandAltarTrigger = 34;

	public const byte MessageTypeSlidingDoorTrigger = 35;

	public const byte MessageTypeHubGunSync = 36;

	public const byte MessageTypeTricksterButtonPress = 37;

	public const byte MessageTypeTricksterCreateButton = 38;

	public const byte MessageTypeChangeExitVisibility = 39;

	public const byte MessageTypeLaserKatanaRoutine = 40;

	public const byte MessageTypeEndBossFlash = 41;

	public const byte MessageTypeEndBossPillar = 42;

	public const byte MessageTypeEndBossThrone = 43;

	public const byte MessageTypeReadyAtTRIVR = 44;

	public const byte MessageTypePlayerWasHurt = 45;

	public const byte MessageTypeBeneathNewRun = 46;

	public const byte MessageTypeBeneathShopItemBought = 47;

	public const byte MessageTypePlaySound = 48;

	public const byte MessageTypeBounceSound = 49;

	public const byte MessageTypeHandshake = 50;

	public const byte MessageTypePlayCustomHitSound = 51;

	public const byte MessageTypeWorkshopLevelFinaliseWeapons = 52;

	public const byte MessageTypeUGCClientLoaded = 53;

	public const byte MessageTypeForceVictoryCondition = 54;

	public const byte MessageTypePlayerArmsBlock = 55;

	public const byte MessageTypeKOKickHit = 56;

	public const byte MessageTypeBerserkHit = 57;

	public const byte MessageTypeProjectileHitPlayer = 58;

	/// <summary>
	/// Zero-length array shared by every user, so an empty payload needs no new allocation.
	/// </summary>
	public static byte[] EmptyByteArray = new byte[0];

	/// <summary>
	/// RFC codes run from 40 to 236. PacketAllowedThisSceneID lets any value of 200 or more through
	/// without a level check, so a new code's number decides whether it bypasses that check.
	/// </summary>
	public const byte RFC_PlayerAction = 40;

	public const byte RFC_PlayerActionWithData = 41;

	public const byte RFC_PlayerActionWithVec3Data = 42;

	public const byte RFC_PlayerThrowAction = 43;

	public const byte RFC_ForceWeaponToPlayer = 44;

	public const byte RFC_PlayerSetTransform = 45;

	public const byte RFC_PlayerEnteredEnemyTriggerZone = 46;

	public const byte RFC_PlayerEnteredLogicTriggerZone = 47;

	public const byte RFC_PlayerTriggeredLogic = 48;

	public const byte RFC_PlayerBeneathSync = 49;

	public const byte RFC_SyncRigidbody = 50;

	public const byte RFC_SyncRigidbodyOwnership = 51;

	public const byte RFC_SyncEntityEffect = 52;

	public const byte RFC_SyncRigidbodyEndOwnership = 53;

	public const byte RFC_SyncRigidbodyDesiredKinematic = 54;

	public const byte RFC_RegenChangedBlocks = 60;

	public const byte RFC_RegenSetBlock = 61;

	public const byte RFC_RegenFull = 62;

	public const byte RFC_SyncVoxelDamageVisual = 63;

	public const byte RFC_RegenClearBlocksAndHide = 64;

	public const byte RFC_SyncWeaponDamage = 70;

	public const byte RFC_SyncWeaponBreak = 71;

	public const byte RFC_SyncWeaponShootVisualOnly = 72;

	public const byte RFC_SyncWeaponShootVisualOnlyArc = 73;

	public const byte RFC_SyncWeaponShootVisualOnlySeeker = 74;

	public const byte RFC_SyncWeaponShootVisualOnlySeekerPlayer = 75;

	public const byte RFC_SyncWeaponEnchant = 76;

	public const byte RFC_SyncWeaponCharge = 77;

	public const byte RFC_SyncSetStored = 78;

	public const byte RFC_SyncAmmoCount = 79;

	public const byte RFC_BurnVoxels = 82;

	public const byte RFC_RemoveBaseBlocksAndConnections = 83;

	public const byte RFC_VoxelObjectSeparateExtraObjects = 84;

	public const byte RFC_VoxelObjectSync = 85;

	public const byte RFC_VoxelObjectSyncNewChunks = 86;

	public const byte RFC_HostReceiveVoxelObjectChange = 87;

	public const byte RFC_ExplodeVoxelObject = 88;

	public const byte RFC_ShockVoxelObject = 89;

	public const byte RFC_TrapSync = 90;

	public const byte RFC_TrapActivate = 91;

	public const byte RFC_TrapReset = 92;

	public const byte RFC_TrapSyncLights = 93;

	public const byte RFC_TrapSyncState = 94;

	public const byte RFC_BreakHandrail = 110;

	public const byte RFC_SyncDestroyOnHit = 111;

	public const byte RFC_SyncDoorOpen = 112;

	public const byte RFC_SharkSpawn = 113;

	public const byte RFC_SyncButtonPress = 114;

	public const byte RFC_SyncSplash = 115;

	public const byte RFC_PlayMusic = 116;

	public const byte RFC_SyncWeaponHitImpact = 117;

	public const byte RFC_SyncWeaponHitSound = 118;

	public const byte RFC_SyncWeaponBlockSound = 119;

	public const byte RFC_PursuerSync = 140;

	public const byte RFC_BeneathHubRandomSync = 141;

	/// <summary>
	/// This is the first code that passes PacketAllowedThisSceneID regardless of level ID.
	/// </summary>
	public const byte RFC_Ping = 200;

	public const byte RFC_Handshake = 201;

	public const byte RFC_Chat = 202;

	public const byte RFC_ChatNotification = 203;

	public const byte RFC_ReceiveMessage = 212;

	public const byte RFC_TNETPacketHandler = 213;

	public const byte RFC_InstantiateRequest = 215;

	public const byte RFC_Instantiate = 216;

	public const byte RFC_SyncSessionInfo = 217;

	public const byte RFC_Disconnect = 218;

	public const byte RFC_SyncMatchInfo = 219;

	public const byte RFC_SyncFactionRelations = 220;

	public const byte RFC_InstantiateRequestID = 221;

	public const byte RFC_InstantiateID = 222;

	public const byte RFC_InstantiateRequestObjectID = 223;

	public const byte RFC_InstantiateObjectID = 224;

	public const byte RFC_InstantiateRequestWeaponIndex = 225;

	public const byte RFC_InstantiateWeaponIndex = 226;

	public const byte RFC_LoadLevel = 230;

	public const byte RFC_BeginLevel = 233;

	public const byte RFC_ArenaSettings = 234;

	public const byte RFC_UGCLevelTransfer = 235;

	public const byte RFC_BeneathSaveTransfer = 236;

	/// <summary>
	/// Enemy RFC codes are their own numbering starting at 2, and some values are skipped.
	/// </summary>
	public const byte RFCEP_RELIABLE_EnemyKill = 2;

	public const byte RFCEP_RELIABLE_EnemySyncChangeAnimController = 3;

	public const byte RFCEP_RELIABLE_EnemyKnockdown = 4;

	public const byte RFCEP_RELIABLE_SyncEnemyState = 5;

	public const byte RFCEP_SyncEnemyMovement = 6;

	public const byte RFCEP_RELIABLE_EnemyAnimationTrigger = 7;

	public const byte RFCEP_SyncEnemyMovementKOed = 8;

	public const byte RFCEP_RELIABLE_EnemyAttackPlayer = 9;

	public const byte RFCEP_RELIABLE_EnemySetTarget = 10;

	public const byte RFCEP_RELIABLE_EnemySyncHealth = 11;

	public const byte RFCEP_EnemySetClientLOD = 12;

	public const byte RFCEP_SyncEnemyMovementKOedFast = 13;

	public const byte RFCEP_RELIABLE_SyncEnemyPlayerRelation = 14;

	public const byte RFCEP_RELIABLE_SyncStartCombat = 15;

	public const byte RFCEP_RELIABLE_SyncShieldStagger = 16;

	public const byte RFCEP_RELIABLE_CrystalEntityPowerState = 17;

	public const byte RFCEP_RELIABLE_CrystalEntityPowerPos = 18;

	public const byte RFCEP_RELIABLE_EnemySubStateSync = 19;

	public const byte RFCEP_RELIABLE_EnemyDamage = 20;

	public const byte RFCEP_RELIABLE_EnemyDisableRagdoll = 21;

	public const byte RFCEP_RELIABLE_EnemyApplyForce = 22;

	public const byte RFCEP_RELIABLE_EnemyPickupAnimation = 26;

	public const byte RFCEP_RELIABLE_EnemyPickUpWeapon = 27;

	public const byte RFCEP_RELIABLE_EnemyShock = 28;

	public const byte RFCEP_RELIABLE_EnemySound = 29;

	public const byte RFCEP_RELIABLE_SyncSpecialAnimation = 30;

	public const byte RFCEP_RELIABLE_EnemyAnimationPlay = 31;

	public const byte RFCEP_RELIABLE_TeleporterMaterialsEffect = 32;

	public const byte RFCEP_RELIABLE_ShardLordTeleporterMaterialsEffect = 33;

	public const byte RFCEP_RELIABLE_SyncAttackAnimation = 34;

	public const byte RFCEP_RELIABLE_SyncDoAttack = 35;

	public const byte RFCEP_RELIABLE_GiantMageCreatePortalRoutineA = 36;

	public const byte RFCEP_RELIABLE_GiantMageCreatePortalRoutineB = 37;

	public const byte RFCEP_RELIABLE_FloatingHeadChargePrepare = 38;

	public const byte RFCEP_RELIABLE_GiantMageInterruptPortal = 39;

	public const byte RFCEP_RELIABLE_MinionShielding = 40;

	public const byte RFCEP_RELIABLE_BoreWormBreach = 41;

	public const byte RFCEP_RELIABLE_BoreWormDescend = 42;

	public const byte RFCEP_RELIABLE_BoreWormMoving = 43;

	public const byte RFCEP_RELIABLE_EnemyAnimationInt = 44;

	public const byte RFCEP_RELIABLE_SyncEnemyBeneathData = 45;

	public const byte RFCEP_RELIABLE_SetPoisoned = 47;

	public const byte RFCEP_RELIABLE_SetToExplode = 48;

	public const byte RFCEP_RELIABLE_ExplodeFromItem = 49;

	public const byte RFCEP_RELIABLE_SetOnFire = 50;

	public const byte RFCEP_RELIABLE_Entangle = 51;

	public const byte RFCEP_RELIABLE_ZoneTrigger = 52;

	public const byte RFCEP_RELIABLE_ObserverTentacleAttack = 53;

	public const byte RFCEP_RELIABLE_NecromancerCreatePortalRoutine = 54;

	public const byte RFCEP_RELIABLE_NecromancerInterruptPortal = 55;

	public const byte RFCEP_RELIABLE_EnemyPlaySound = 56;

	public const byte RFCEP_RELIABLE_EnemyCrystalEntityChargeSound = 57;

	public const byte RFCEP_RELIABLE_EnemyDetectionSound = 58;

	public const byte RFCEP_RELIABLE_EnemyKnockback = 59;

	public const byte RFCEP_RELIABLE_SetChaos = 60;

	public const byte RFCEP_RELIABLE_SetGuardingPlayer = 61;

	public const byte RFCEP_RELIABLE_SetLastAttackTime = 62;

	/// <summary>
	/// Small instantiate codes that sit apart from the RCC_ codes below.
	/// </summary>
	public const byte DefaultInstantiate1 = 1;

	public const byte DefaultInstantiate2 = 2;

	public const byte DefaultInstantiate3 = 3;

	/// <summary>
	/// Creation codes 40–43 reuse numbers that are also used by the message-type and RFC constants.
	/// </summary>
	public const byte RCC_EnemySpawn = 40;

	public const byte RCC_WeaponSpawn = 41;

	public const byte RCC_NetCreateObject = 42;

	public const byte RCC_WeaponSpawnForEnemy = 43;

	/// <summary>
	/// Each cache array is shared by every method that builds or returns that size, and its
	/// contents persist between calls. The 3-, 7-, 8-, 13- and 14-byte arrays are reachable only
	/// through the packet helpers, not through GetCachedByteArray.
	/// </summary>
	private static byte[] Cache1ByteArray = new byte[1];

	private static byte[] Cache2ByteArray = new byte[2];

	private static byte[] Cache3ByteArray = new byte[3];

	private static byte[] Cache4ByteArray = new byte[4];

	private static byte[] Cache5ByteArray = new byte[5];

	private static byte[] Cache7ByteArray = new byte[7];

	private static byte[] Cache8ByteArray = new byte[8];

	private static byte[] Cache12ByteArray = new byte[12];

	private static byte[] Cache13ByteArray = new byte[13];

	private static byte[] Cache14ByteArray = new byte[14];
}
