/*
 * Holds the editable state of a user-made level (rooms, platforms, logic zones, stairs, props,
 * weapons, characters and player spawns) and turns it into bytes and back for undo and redo.
 * BinaryFormatter writes every field not marked NonSerialized. The version2Extra and version4Extra
 * objects stay outside that stream and are written by their own methods, which UndoState stores
 * beside the main bytes. Rooms link their walls to other rooms' walls by ID and wall index, so
 * adding corners must shift the indexes other rooms hold. Props and weapons share one 65536-bit ID
 * bitmask, and logic connections and parent/child groups refer to those IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using RTEditor;
using UnityEngine;

/// <summary>
/// Root object passed to BinaryFormatter; the nested types carry Serializable so they can be
/// written in the same stream.
/// </summary>
[Serializable]
public class UGCLevel
{
	/// <summary>
	/// Two-float struct used for the corners of rooms, platforms and zones; the Vector2 constructor
	/// and AsVector2 convert to and from Unity's type.
	/// </summary>
	[Serializable]
	public struct UGCVector2
	{
		public float x;

		public float y;

		public UGCVector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public UGCVector2(Vector2 vec2)
		{
			this.x = vec2.x;
			this.y = vec2.y;
		}

		public Vector2 AsVector2
		{
			get
			{
				return new Vector2(this.x, this.y);
			}
		}

		public static UGCVector2 operator +(UGCVector2 a, UGCVector2 b)
		{
			return new UGCVector2(a.x + b.x, a.y + b.y);
		}

		public static UGCVector2 operator -(UGCVector2 a, UGCVector2 b)
		{
			return new UGCVector2(a.x - b.x, a.y - b.y);
		}

		public static UGCVector2 operator *(UGCVector2 a, float s)
		{
			return new UGCVector2(a.x * s, a.y * s);
		}

		public static UGCVector2 operator *(float s, UGCVector2 a)
		{
			return new UGCVector2(a.x * s, a.y * s);
		}

		public static UGCVector2 operator /(UGCVector2 a, float s)
		{
			return new UGCVector2(a.x / s, a.y / s);
		}

		/// <summary>
		/// The ! operator negates both components, so !(2, -3) is (-2, 3).
		/// </summary>
		public static UGCVector2 operator !(UGCVector2 o)
		{
			return new UGCVector2(-o.x, -o.y);
		}

		/// <summary>
		/// Exact float comparison with no tolerance; code that needs nearness uses Distance with
		/// its own threshold, as FixWallConnections does with 0.05.
		/// </summary>
		public static bool operator ==(UGCVector2 a, UGCVector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(UGCVector2 a, UGCVector2 b)
		{
			return a.x != b.x || a.y != b.y;
		}

		public override int GetHashCode()
		{
			return (17 * 23 + this.x.GetHashCode()) * 23 + this.x.GetHashCode();
		}

		public override bool Equals(object o)
		{
			UGCVector2 ugcvector = (UGCVector2)o;
			return this.x == ugcvector.x && this.y == ugcvector.y;
		}

		public float magnitude
		{
			get
			{
				return Mathf.Sqrt(this.x * this.x + this.y * this.y);
			}
		}

		/// <summary>
		/// Divides in place by the length, so (3, 4) with length 5 becomes (0.6, 0.8). For a zero
		/// vector the division is 0 / 0 and both components become NaN.
		/// </summary>
		public void Normalize()
		{
			float length = this.magnitude;
			this.x /= length;
			this.y /= length;
		}

		public static float Dot(UGCVector2 a, UGCVector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		public static float Distance(UGCVector2 a, UGCVector2 b)
		{
			return Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
		}

		public static float SqrMagnitude(UGCVector2 o)
		{
			return o.x * o.x + o.y * o.y;
		}
	}

	/// <summary>
	/// Describes one wall of a room: which wall of which other room it joins, plus its door type
	/// and door prop. An otherRoomWallIndex of -1 together with an otherRoomID of 255 means the
	/// wall joins nothing.
	/// </summary>
	[Serializable]
	public class WallConnection
	{
		public WallConnection()
		{
		}

		/// <summary>
		/// Records both the live room object and its roomID. Passing null stores 255 as the ID.
		/// </summary>
		public WallConnection(LevelEditorRoom otherRoom, int otherRoomWallIndex)
		{
			this.otherRoomInstance = otherRoom;
			this.otherRoomWallIndex = otherRoomWallIndex;
			this.otherRoomID = ((otherRoom != null) ? otherRoom.roomState.roomID : byte.MaxValue);
		}

		/// <summary>
		/// Uses the cached instance when it converts to true and otherwise looks the room up by
		/// otherRoomID. The ID is the only link that survives serialization, because
		/// otherRoomInstance is NonSerialized.
		/// </summary>
		public LevelEditorRoom otherRoom
		{
			get
			{
				if (this.otherRoomInstance)
				{
					return this.otherRoomInstance;
				}
				return LevelEditor.GetRoomByID(this.otherRoomID);
			}
		}

		public void Set(LevelEditorRoom otherRoom, int otherRoomWallIndex)
		{
			this.otherRoomInstance = otherRoom;
			this.otherRoomWallIndex = otherRoomWallIndex;
			this.otherRoomID = ((otherRoom != null) ? otherRoom.roomState.roomID : byte.MaxValue);
		}

		/// <summary>
		/// Sets only the ID and the index and leaves otherRoomInstance as it was, so otherRoom
		/// keeps returning any instance cached earlier. FixWallConnections uses this overload to
		/// move links and to clear them.
		/// </summary>
		public void Set(byte otherRoomId, int otherRoomWallIndex)
		{
			this.otherRoomWallIndex = otherRoomWallIndex;
			this.otherRoomID = otherRoomId;
		}

		/// <summary>
		/// True for the single and double no-connection types whether or not the wall is linked.
		/// True for the eight connected single, double and keyed types only while the wall is
		/// linked (otherRoomWallIndex at least 0). The none, wall and open types give false.
		/// </summary>
		public bool NeedsDoor()
		{
			return this.doorType == DoorType_SingleNoConnection || this.doorType == DoorType_DoubleNoConnection || (this.otherRoomWallIndex >= 0 && (this.doorType == DoorType_Single || this.doorType == DoorType_SingleRedKey || this.doorType == DoorType_SingleBlueKey || this.doorType == DoorType_SingleYellowKey || this.doorType == DoorType_Double || this.doorType == DoorType_DoubleRedKey || this.doorType == DoorType_DoubleBlueKey || this.doorType == DoorType_DoubleYellowKey));
		}

		/// <summary>
		/// The room with the lower roomID owns a shared wall, so of two rooms with different IDs
		/// only one is master. A wall linked to ID 255 is always owned by this side. Example: for
		/// rooms 3 and 7 sharing a wall, room 3 is master.
		/// </summary>
		public bool ThisRoomIsMaster(LevelEditorRoom thisRoom, int thisRoomWallIndex)
		{
			return (thisRoom.roomState.roomID < this.otherRoomID) || this.otherRoomID == 255;
		}

		public bool IsConnectedToNothing()
		{
			return this.doorType == DoorType_OpenNoConnection || this.doorType == DoorType_SingleNoConnection || this.doorType == DoorType_DoubleNoConnection;
		}

		/// <summary>
		/// Values 0 to 9 are door types for walls linked to another room; 200 to 203 are the
		/// variants for walls that lead nowhere.
		/// </summary>
		public const byte DoorType_None = 0;

		public const byte DoorType_Single = 1;

		public const byte DoorType_Double = 2;

		public const byte DoorType_Wall = 3;

		public const byte DoorType_SingleRedKey = 4;

		public const byte DoorType_SingleBlueKey = 5;

		public const byte DoorType_SingleYellowKey = 6;

		public const byte DoorType_DoubleRedKey = 7;

		public const byte DoorType_DoubleBlueKey = 8;

		public const byte DoorType_DoubleYellowKey = 9;

		public const byte DoorType_OpenNoConnection = 200;

		public const byte DoorType_SingleNoConnection = 201;

		public const byte DoorType_DoubleNoConnection = 202;

		public const byte DoorType_WallNoConnection = 203;

		/// <summary>
		/// The double door is twice the single width, 2.56 against 1.28, at the same height of
		/// 2.485.
		/// </summary>
		public const float SingleDoorWidth = 1.28f;

		public const float SingleDoorHeight = 2.485f;

		public const float DoubleDoorWidth = 2.56f;

		public const float DoubleDoorHeight = 2.485f;

		/// <summary>
		/// Index of the matching wall in the other room, or -1 when the wall is unlinked.
		/// IncrementOtherRoomsWallConnections shifts it when that other room gains corners.
		/// </summary>
		public int otherRoomWallIndex = -1;

		/// <summary>
		/// 255 marks no room. GetNewRoomID stops at 254, so it never issues this value.
		/// </summary>
		public byte otherRoomID = byte.MaxValue;

		[NonSerialized]
		public LevelEditorRoom otherRoomInstance;

		public byte doorType;

		public byte doorProp;
	}

	/// <summary>
	/// Height, vertical offset, texture scales and face flags, shared by rooms, platforms and
	/// zones.
	/// </summary>
	[Serializable]
	public class RoomInfo
	{
		/// <summary>
		/// Alias of doBackfacesOnFloor: reads and writes go to the same field, so changing either
		/// one changes the other.
		/// </summary>
		public bool haveFloor
		{
			get
			{
				return this.doBackfacesOnFloor;
			}
			set
			{
				this.doBackfacesOnFloor = value;
			}
		}

		/// <summary>
		/// Compares all nine fields with exact float equality. This is an overload taking RoomInfo,
		/// not an override of object.Equals, and a null argument throws a NullReferenceException.
		/// </summary>
		public bool Equals(RoomInfo to)
		{
			return to.wallHeight == this.wallHeight && to.yPosition == this.yPosition && to.uvScaleFloor == this.uvScaleFloor && to.uvScaleWalls == this.uvScaleWalls && to.uvScaleCeiling == this.uvScaleCeiling && to.haveCeiling == this.haveCeiling && to.doBackfacesOnWalls == this.doBackfacesOnWalls && to.doBackfacesOnFloor == this.doBackfacesOnFloor && to.doBackfacesOnCeiling == this.doBackfacesOnCeiling;
		}

		public void CopyTo(RoomInfo to)
		{
			to.wallHeight = this.wallHeight;
			to.yPosition = this.yPosition;
			to.uvScaleFloor = this.uvScaleFloor;
			to.uvScaleWalls = this.uvScaleWalls;
			to.uvScaleCeiling = this.uvScaleCeiling;
			to.haveCeiling = this.haveCeiling;
			to.doBackfacesOnWalls = this.doBackfacesOnWalls;
			to.doBackfacesOnFloor = this.doBackfacesOnFloor;
			to.doBackfacesOnCeiling = this.doBackfacesOnCeiling;
		}

		/// <summary>
		/// The defaults give a room 5 units tall at height 0, with quarter-scale textures, a
		/// ceiling, and every face drawing backfaces.
		/// </summary>
		public float wallHeight = 5f;

		public float yPosition;

		public float uvScaleFloor = 0.25f;

		public float uvScaleWalls = 0.25f;

		public float uvScaleCeiling = 0.25f;

		public bool haveCeiling = true;

		public bool doBackfacesOnWalls = true;

		public bool doBackfacesOnFloor = true;

		public bool doBackfacesOnCeiling = true;
	}

	/// <summary>
	/// Outline of a room. Wall i runs from corners[i] to corners[(i + 1) % count] and is described
	/// by wallConnections[i], so the two lists must stay the same length and in step.
	/// </summary>
	[Serializable]
	public class RoomState
	{
		/// <summary>
		/// Starts with no corners and one wall material of 0. roomID is 0 here; GetNewRoomID gives
		/// the lowest ID not yet in use.
		/// </summary>
		public RoomState()
		{
			this.roomID = 0;
			this.roomInfo = new RoomInfo();
			this.corners = new List<UGCVector2>();
			this.wallConnections = new List<WallConnection>();
			this.wallMaterials = new List<ushort>();
			this.wallMaterials.Add(0);
		}

		/// <summary>
		/// Copies geometry, materials and room settings into an existing RoomState, but not roomID.
		/// Walls linked to another room come out as new, unlinked connections with door type 0.
		/// Unlinked walls keep their door type and door prop.
		/// </summary>
		public void CopyTo(RoomState copyTo)
		{
			copyTo.roomInfo.doBackfacesOnCeiling = this.roomInfo.doBackfacesOnCeiling;
			copyTo.roomInfo.doBackfacesOnFloor = this.roomInfo.doBackfacesOnFloor;
			copyTo.roomInfo.doBackfacesOnWalls = this.roomInfo.doBackfacesOnWalls;
			copyTo.roomInfo.haveCeiling = this.roomInfo.haveCeiling;
			copyTo.roomInfo.uvScaleCeiling = this.roomInfo.uvScaleCeiling;
			copyTo.roomInfo.uvScaleFloor = this.roomInfo.uvScaleFloor;
			copyTo.roomInfo.uvScaleWalls = this.roomInfo.uvScaleWalls;
			copyTo.roomInfo.wallHeight = this.roomInfo.wallHeight;
			copyTo.roomInfo.yPosition = this.roomInfo.yPosition;
			// UGCVector2 is a struct, so AddRange copies the corner values, and the two rooms can
			// then be edited separately.
			copyTo.corners.Clear();
			copyTo.corners.AddRange(this.corners);
			copyTo.floorMaterial = this.floorMaterial;
			copyTo.ceilingMaterial = this.ceilingMaterial;
			copyTo.wallMaterials.Clear();
			copyTo.wallMaterials.AddRange(this.wallMaterials);
			copyTo.wallConnections.Clear();
			foreach (WallConnection wallConnection in this.wallConnections)
			{
				WallConnection copy = new WallConnection();
				if (wallConnection.otherRoomWallIndex < 0)
				{
					copy.doorType = wallConnection.doorType;
					copy.doorProp = wallConnection.doorProp;
				}
				copyTo.wallConnections.Add(copy);
			}
		}

		/// <summary>
		/// Inserts a corner after afterIndex, which splits wall afterIndex in two, and gives the
		/// second half a new unlinked connection. It then shifts other rooms' references to walls
		/// past the split. Example with 4 corners and afterIndex 1: the new corner becomes index 2,
		/// and old walls 2 and 3 become 3 and 4. With incrementFrom true, references to wall 1 also
		/// shift, so a link on the split wall moves to its second half.
		/// </summary>
		public void AddCorner(UGCLevel ugcLevel, int afterIndex, UGCVector2 position, bool incrementFrom)
		{
			this.corners.Insert(afterIndex + 1, position);
			this.wallConnections.Insert(afterIndex + 1, new WallConnection());
			this.IncrementOtherRoomsWallConnections(ugcLevel, incrementFrom ? afterIndex : (afterIndex + 1));
		}

		/// <summary>
		/// Visits each room that this room links to, once each through visitedRooms. In each one it
		/// increments every wall index that points back at this room and is at least
		/// incrementAfterIndex. Rooms that link here without being linked back are not reached.
		/// AddCorner calls this after inserting, so the new unlinked connection is skipped.
		/// </summary>
		public void IncrementOtherRoomsWallConnections(UGCLevel ugcLevel, int incrementAfterIndex)
		{
			List<RoomState> visitedRooms = new List<RoomState>(5);
			int count = this.wallConnections.Count;
			for (int i = 0; i < count; i++)
			{
				if (this.wallConnections[i].otherRoomWallIndex >= 0)
				{
					RoomState roomFromID = ugcLevel.GetRoomFromID(this.wallConnections[i].otherRoomID);
					if (roomFromID != null && !visitedRooms.Contains(roomFromID))
					{
						visitedRooms.Add(roomFromID);
						int otherWallCount = roomFromID.wallConnections.Count;
						for (int j = 0; j < otherWallCount; j++)
						{
							if (roomFromID.wallConnections[j].otherRoomID == this.roomID && roomFromID.wallConnections[j].otherRoomWallIndex >= incrementAfterIndex)
							{
								roomFromID.wallConnections[j].otherRoomWallIndex++;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each linked wall longer than its partner by more than 0.01, adds or moves corners so
		/// that one segment matches the partner's endpoints and only that segment keeps the link.
		/// Example: wall (0,0)-(10,0) is linked to (2,0)-(5,0). The start is 2 from (2,0), over
		/// 0.05, so a corner is added there and the link moves to (2,0)-(10,0). The end is nearest
		/// (5,0), 5 away, so a second corner splits off (5,0)-(10,0) as an unlinked wall.
		/// </summary>
		public void FixWallConnections(UGCLevel ugcLevel)
		{
			for (int i = 0; i < this.wallConnections.Count; i++)
			{
				WallConnection wallConnection = this.wallConnections[i];
				if (this.wallConnections[i].otherRoomWallIndex >= 0)
				{
					float wallLength = this.WallLength(i);
					// The partner room must exist, because its result is used without a null
					// check.
					RoomState roomFromID = ugcLevel.GetRoomFromID(wallConnection.otherRoomID);
					float otherWallLength = roomFromID.WallLength(wallConnection.otherRoomWallIndex);
					if (wallLength > otherWallLength && Mathf.Abs(wallLength - otherWallLength) > 0.01f)
					{
						int nextCornerIndex = (i + 1) % this.corners.Count;
						int otherNextCornerIndex = (wallConnection.otherRoomWallIndex + 1) % roomFromID.corners.Count;
						UGCVector2 wallStart = this.corners[i];
						UGCVector2 wallEnd = this.corners[nextCornerIndex];
						UGCVector2 otherWallStart = roomFromID.corners[wallConnection.otherRoomWallIndex];
						UGCVector2 otherWallEnd = roomFromID.corners[otherNextCornerIndex];
						float startToOtherStart = UGCVector2.Distance(wallStart, otherWallStart);
						float startToOtherEnd = UGCVector2.Distance(wallStart, otherWallEnd);
						// The start of this wall is paired with whichever partner endpoint is
						// nearer, since the partner wall may run in either direction.
						if (startToOtherStart < startToOtherEnd)
						{
							// Over 0.05 away, a new corner is inserted at the partner endpoint;
							// within 0.05, the existing corner is moved onto it.
							if (startToOtherStart > 0.05f)
							{
								this.AddCorner(ugcLevel, i, otherWallStart, true);
								// i now points to the new wall that begins at the partner
								// endpoint. The link and door settings move to it, the original
								// wall's connection is reset to unlinked with door type 0, and
								// nextCornerIndex is recomputed for the end check.
								i++;
								this.wallConnections[i].Set(wallConnection.otherRoomID, wallConnection.otherRoomWallIndex);
								this.wallConnections[i].doorProp = wallConnection.doorProp;
								this.wallConnections[i].doorType = wallConnection.doorType;
								wallConnection.Set(byte.MaxValue, -1);
								wallConnection.doorType = 0;
								nextCornerIndex = (i + 1) % this.corners.Count;
							}
							else
							{
								this.corners[i] = otherWallStart;
							}
						}
						else if (startToOtherEnd > 0.05f)
						{
							this.AddCorner(ugcLevel, i, otherWallEnd, true);
							i++;
							this.wallConnections[i].Set(wallConnection.otherRoomID, wallConnection.otherRoomWallIndex);
							this.wallConnections[i].doorProp = wallConnection.doorProp;
							this.wallConnections[i].doorType = wallConnection.doorType;
							wallConnection.Set(byte.MaxValue, -1);
							wallConnection.doorType = 0;
							nextCornerIndex = (i + 1) % this.corners.Count;
						}
						else
						{
							this.corners[i] = otherWallEnd;
						}
						// wallEnd still holds the original end position and is matched the same
						// way against the nearer partner endpoint.
						float endToOtherStart = UGCVector2.Distance(wallEnd, otherWallStart);
						float endToOtherEnd = UGCVector2.Distance(wallEnd, otherWallEnd);
						if (endToOtherStart < endToOtherEnd)
						{
							if (endToOtherStart > 0.05f)
							{
								// incrementFrom is false here because the link stays on wall i, so
								// only references to walls after it shift.
								this.AddCorner(ugcLevel, i, otherWallStart, false);
							}
							else
							{
								this.corners[nextCornerIndex] = otherWallStart;
							}
						}
						else if (endToOtherEnd > 0.05f)
						{
							this.AddCorner(ugcLevel, i, otherWallEnd, false);
						}
						else
						{
							this.corners[nextCornerIndex] = otherWallEnd;
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps from the last corner to the first, so with 4 corners WallLength(3) measures
		/// corners[3] to corners[0].
		/// </summary>
		public float WallLength(int corner)
		{
			return UGCVector2.Distance(this.corners[corner], this.corners[(corner + 1) % this.corners.Count]);
		}

		public byte roomID;

		public RoomInfo roomInfo;

		public List<UGCVector2> corners;

		public List<WallConnection> wallConnections;

		public ushort floorMaterial;

		public ushort ceilingMaterial;

		public List<ushort> wallMaterials;
	}

	/// <summary>
	/// Same outline, materials and RoomInfo as a room, but without wall connections, so CopyTo
	/// needs no link handling.
	/// </summary>
	[Serializable]
	public class PlatformState
	{
		public PlatformState()
		{
			this.platformID = 0;
			this.roomInfo = new RoomInfo();
			this.corners = new List<UGCVector2>();
			this.wallMaterials = new List<ushort>();
			this.wallMaterials.Add(0);
		}

		public void CopyTo(PlatformState copyTo)
		{
			copyTo.roomInfo.doBackfacesOnCeiling = this.roomInfo.doBackfacesOnCeiling;
			copyTo.roomInfo.doBackfacesOnFloor = this.roomInfo.doBackfacesOnFloor;
			copyTo.roomInfo.doBackfacesOnWalls = this.roomInfo.doBackfacesOnWalls;
			copyTo.roomInfo.haveCeiling = this.roomInfo.haveCeiling;
			copyTo.roomInfo.uvScaleCeiling = this.roomInfo.uvScaleCeiling;
			copyTo.roomInfo.uvScaleFloor = this.roomInfo.uvScaleFloor;
			copyTo.roomInfo.uvScaleWalls = this.roomInfo.uvScaleWalls;
			copyTo.roomInfo.wallHeight = this.roomInfo.wallHeight;
			copyTo.roomInfo.yPosition = this.roomInfo.yPosition;
			copyTo.corners.Clear();
			copyTo.corners.AddRange(this.corners);
			copyTo.floorMaterial = this.floorMaterial;
			copyTo.ceilingMaterial = this.ceilingMaterial;
			copyTo.wallMaterials.Clear();
			copyTo.wallMaterials.AddRange(this.wallMaterials);
		}

		public byte platformID;

		public RoomInfo roomInfo;

		public List<UGCVector2> corners;

		public ushort floorMaterial;

		public ushort ceilingMaterial;

		public List<ushort> wallMaterials;
	}

	/// <summary>
	/// Outline of a logic zone, with the IDs of the spawners, characters, props and doors it
	/// affects and eight flags packed into settings.
	/// </summary>
	[Serializable]
	public class ZoneState
	{
		/// <summary>
		/// The flags set here give settings 1 + 4 + 8 + 16 = 29: StartCombat, LogicToggle, LogicOn
		/// and OnEnter are on and the rest are off.
		/// </summary>
		public ZoneState()
		{
			this.zoneID = 0;
			this.roomInfo = new RoomInfo();
			this.corners = new List<UGCVector2>();
			this.spawners = new List<byte>();
			this.characters = new List<byte>();
			this.props = new List<ushort>();
			this.doors = new List<ushort>();
			this.StartCombat = true;
			this.EndZone = false;
			this.LogicToggle = true;
			this.LogicOn = true;
			this.OnEnter = true;
			this.WorksOnce = false;
		}

		public void CopyTo(ZoneState copyTo)
		{
			copyTo.roomInfo.doBackfacesOnCeiling = this.roomInfo.doBackfacesOnCeiling;
			copyTo.roomInfo.doBackfacesOnFloor = this.roomInfo.doBackfacesOnFloor;
			copyTo.roomInfo.doBackfacesOnWalls = this.roomInfo.doBackfacesOnWalls;
			copyTo.roomInfo.haveCeiling = this.roomInfo.haveCeiling;
			copyTo.roomInfo.uvScaleCeiling = this.roomInfo.uvScaleCeiling;
			copyTo.roomInfo.uvScaleFloor = this.roomInfo.uvScaleFloor;
			copyTo.roomInfo.uvScaleWalls = this.roomInfo.uvScaleWalls;
			copyTo.roomInfo.wallHeight = this.roomInfo.wallHeight;
			copyTo.roomInfo.yPosition = this.roomInfo.yPosition;
			copyTo.corners.Clear();
			copyTo.corners.AddRange(this.corners);
			copyTo.spawners.Clear();
			copyTo.spawners.AddRange(this.spawners);
			copyTo.characters.Clear();
			copyTo.characters.AddRange(this.characters);
			copyTo.props.Clear();
			copyTo.props.AddRange(this.props);
			copyTo.doors.Clear();
			copyTo.doors.AddRange(this.doors);
			copyTo.settings = this.settings;
		}

		/// <summary>
		/// Compares only RoomInfo and the flag byte; corners, zoneID and the ID lists are ignored.
		/// </summary>
		public bool Equals(ZoneState to)
		{
			return to.roomInfo.Equals(this.roomInfo) && to.settings == this.settings;
		}

		/// <summary>
		/// Each flag property owns one bit of settings, from bit 0 for StartCombat to bit 7 for
		/// KillPlayers. A setter ORs its bit in, or masks it off with the complement; for example,
		/// 254 clears bit 0.
		/// </summary>
		public bool StartCombat
		{
			get
			{
				return (this.settings & 1) == 1;
			}
			set
			{
				if (value)
				{
					this.settings |= 1;
					return;
				}
				this.settings = ((byte)(this.settings & 254));
			}
		}

		public bool EndZone
		{
			get
			{
				return (this.settings & 2) == 2;
			}
			set
			{
				if (value)
				{
					this.settings |= 2;
					return;
				}
				this.settings = ((byte)(this.settings & 253));
			}
		}

		public bool LogicToggle
		{
			get
			{
				return (this.settings & 4) == 4;
			}
			set
			{
				if (value)
				{
					this.settings |= 4;
					return;
				}
				this.settings = ((byte)(this.settings & 251));
			}
		}

		public bool LogicOn
		{
			get
			{
				return (this.settings & 8) == 8;
			}
			set
			{
				if (value)
				{
					this.settings |= 8;
					return;
				}
				this.settings = ((byte)(this.settings & 247));
			}
		}

		public bool OnEnter
		{
			get
			{
				return (this.settings & 16) == 16;
			}
			set
			{
				if (value)
				{
					this.settings |= 16;
					return;
				}
				this.settings = ((byte)(this.settings & 239));
			}
		}

		public bool WorksOnce
		{
			get
			{
				return (this.settings & 32) == 32;
			}
			set
			{
				if (value)
				{
					this.settings |= 32;
					return;
				}
				this.settings = ((byte)(this.settings & 223));
			}
		}

		public bool KillEnemies
		{
			get
			{
				return (this.settings & 64) == 64;
			}
			set
			{
				if (value)
				{
					this.settings |= 64;
					return;
				}
				this.settings = ((byte)(this.settings & 191));
			}
		}

		public bool KillPlayers
		{
			get
			{
				return (this.settings & 128) == 128;
			}
			set
			{
				if (value)
				{
					this.settings |= 128;
					return;
				}
				this.settings = ((byte)(this.settings & 127));
			}
		}

		public byte zoneID;

		public RoomInfo roomInfo;

		public List<UGCVector2> corners;

		public List<byte> spawners;

		public List<byte> characters;

		public List<ushort> props;

		public List<ushort> doors;

		public byte settings;
	}

	/// <summary>
	/// Links one source prop, fromProp, to the spawners, characters, props and doors it acts on,
	/// and has its own compact Serialize and Deserialize.
	/// </summary>
	[Serializable]
	public class LogicConnection
	{
		/// <summary>
		/// Setting the three flags through settings puts a byte of 7 into spawners[0]. A new
		/// connection therefore holds one spawner entry, and IsModified reports false for it.
		/// </summary>
		public LogicConnection()
		{
			this.spawners = new List<byte>(4);
			this.characters = new List<byte>(4);
			this.props = new List<ushort>(4);
			this.doors = new List<ushort>(4);
			this.LogicToggle = true;
			this.LogicOn = true;
			this.LogicCanUnpress = true;
		}

		/// <summary>
		/// The flag byte is stored in spawners[0] rather than in a field of its own, and an empty
		/// list gets a 0 added first. Spawner IDs therefore start at index 1.
		/// </summary>
		public byte settings
		{
			get
			{
				if (this.spawners == null || this.spawners.Count == 0)
				{
					this.spawners.Add(0);
				}
				return this.spawners[0];
			}
			set
			{
				if (this.spawners == null || this.spawners.Count == 0)
				{
					this.spawners.Add(0);
				}
				this.spawners[0] = value;
			}
		}

		/// <summary>
		/// True once any flag differs from the all-on default or any target exists. Spawners count
		/// only from two entries up, because the first entry is the flag byte.
		/// </summary>
		public bool IsModified()
		{
			return (this.spawners.Count > 0 && !(this.LogicOn && this.LogicToggle && this.LogicCanUnpress)) || this.spawners.Count > 1 || this.characters.Count > 0 || this.props.Count > 0 || this.doors.Count > 0;
		}

		public bool HasConnection()
		{
			return this.spawners.Count > 1 || this.characters.Count > 0 || this.props.Count > 0 || this.doors.Count > 0;
		}

		/// <summary>
		/// Layout: fromProp as two bytes in BitConverter's machine byte order, then one byte for
		/// each of the four counts, then the spawner and character bytes, then two bytes per prop
		/// ID and door ID. Example: 1 spawner entry, 2 characters, 1 prop and 0 doors give 6 + 1 +
		/// 2 + 2 = 11 bytes. Each count is cast to byte, which keeps only its low eight bits.
		/// </summary>
		public virtual byte[] Serialize()
		{
			int spawnerCount = this.spawners.Count;
			int characterCount = this.characters.Count;
			int propCount = this.props.Count;
			int doorCount = this.doors.Count;
			byte[] data = new byte[6 + spawnerCount + characterCount + propCount * 2 + doorCount * 2];
			Array.Copy(BitConverter.GetBytes(this.fromProp), 0, data, 0, 2);
			data[2] = (byte)spawnerCount;
			data[3] = (byte)characterCount;
			data[4] = (byte)propCount;
			data[5] = (byte)doorCount;
			int offset = 6;
			for (int i = 0; i < spawnerCount; i++)
			{
				data[offset] = this.spawners[i];
				offset++;
			}
			for (int j = 0; j < characterCount; j++)
			{
				data[offset] = this.characters[j];
				offset++;
			}
			for (int k = 0; k < propCount; k++)
			{
				Array.Copy(BitConverter.GetBytes(this.props[k]), 0, data, offset, 2);
				offset += 2;
			}
			for (int l = 0; l < doorCount; l++)
			{
				Array.Copy(BitConverter.GetBytes(this.doors[l]), 0, data, offset, 2);
				offset += 2;
			}
			return data;
		}

		/// <summary>
		/// Reads the layout Serialize writes, beginning at start, and reuses existing lists when
		/// present. Returns the number of bytes consumed, so the next record begins at start plus
		/// that value. The flag byte comes back as spawners[0].
		/// </summary>
		public virtual int Deserialize(byte[] bytes, int start)
		{
			int offset = start;
			this.fromProp = BitConverter.ToUInt16(bytes, offset);
			int spawnerCount = bytes[offset + 2];
			int characterCount = bytes[offset + 3];
			int propCount = bytes[offset + 4];
			int doorCount = bytes[offset + 5];
			offset += 6;
			if (this.spawners != null)
			{
				this.spawners.Clear();
			}
			else
			{
				this.spawners = new List<byte>(spawnerCount);
			}
			if (this.characters != null)
			{
				this.characters.Clear();
			}
			else
			{
				this.characters = new List<byte>(characterCount);
			}
			if (this.props != null)
			{
				this.props.Clear();
			}
			else
			{
				this.props = new List<ushort>(propCount);
			}
			if (this.doors != null)
			{
				this.doors.Clear();
			}
			else
			{
				this.doors = new List<ushort>(doorCount);
			}
			for (int i = 0; i < spawnerCount; i++)
			{
				this.spawners.Add(bytes[offset]);
				offset++;
			}
			for (int j = 0; j < characterCount; j++)
			{
				this.characters.Add(bytes[offset]);
				offset++;
			}
			for (int k = 0; k < propCount; k++)
			{
				this.props.Add(BitConverter.ToUInt16(bytes, offset));
				offset += 2;
			}
			for (int l = 0; l < doorCount; l++)
			{
				this.doors.Add(BitConverter.ToUInt16(bytes, offset));
				offset += 2;
			}
			return offset - start;
		}

		/// <summary>
		/// Bits 0, 1 and 2 of the flag byte. Every get or set goes through settings and so reads or
		/// writes spawners[0].
		/// </summary>
		public bool LogicToggle
		{
			get
			{
				return (this.settings & 1) == 1;
			}
			set
			{
				if (value)
				{
					this.settings |= 1;
					return;
				}
				this.settings = ((byte)(this.settings & 254));
			}
		}

		public bool LogicOn
		{
			get
			{
				return (this.settings & 2) == 2;
			}
			set
			{
				if (value)
				{
					this.settings |= 2;
					return;
				}
				this.settings = ((byte)(this.settings & 253));
			}
		}

		public bool LogicCanUnpress
		{
			get
			{
				return (this.settings & 4) == 4;
			}
			set
			{
				if (value)
				{
					this.settings |= 4;
					return;
				}
				this.settings = ((byte)(this.settings & 251));
			}
		}

		public ushort fromProp;

		public List<byte> spawners;

		public List<byte> characters;

		public List<ushort> props;

		public List<ushort> doors;
	}

	/// <summary>
	/// One group: a parent prop ID and the IDs of the props attached to it, with 65535 meaning no
	/// parent. order and its two helper fields are scratch values for
	/// ProcessParentChildRelationships and are not serialized.
	/// </summary>
	[Serializable]
	public class ParentChildRelationship
	{
		public ParentChildRelationship()
		{
			this.parentProp = 65535;
			this.childProps = new List<ushort>(4);
		}

		public bool IsModified()
		{
			return this.parentProp != 65535 || this.childProps.Count > 0;
		}

		public bool HasParent()
		{
			return this.parentProp != 65535;
		}

		public bool HasChildren()
		{
			return this.childProps.Count > 0;
		}

		/// <summary>
		/// Layout: the parent ID in two bytes, the child count in two bytes, then two bytes per
		/// child, all in BitConverter's machine order. Three children give 4 + 6 = 10 bytes.
		/// </summary>
		public virtual byte[] Serialize()
		{
			int childCount = this.childProps.Count;
			byte[] data = new byte[4 + childCount * 2];
			Array.Copy(BitConverter.GetBytes(this.parentProp), 0, data, 0, 2);
			Array.Copy(BitConverter.GetBytes((ushort)childCount), 0, data, 2, 2);
			int offset = 4;
			for (int i = 0; i < childCount; i++)
			{
				Array.Copy(BitConverter.GetBytes(this.childProps[i]), 0, data, offset, 2);
				offset += 2;
			}
			return data;
		}

		/// <summary>
		/// Returns the bytes read, which is 4 plus twice the child count.
		/// </summary>
		public virtual int Deserialize(byte[] bytes, int start)
		{
			int offset = start;
			this.parentProp = BitConverter.ToUInt16(bytes, offset);
			offset += 2;
			int childCount = BitConverter.ToUInt16(bytes, offset);
			offset += 2;
			if (this.childProps != null)
			{
				this.childProps.Clear();
			}
			else
			{
				this.childProps = new List<ushort>(childCount);
			}
			for (int i = 0; i < childCount; i++)
			{
				this.childProps.Add(BitConverter.ToUInt16(bytes, offset));
				offset += 2;
			}
			return offset - start;
		}

		public ushort parentProp;

		public List<ushort> childProps;

		[NonSerialized]
		public int order;

		[NonSerialized]
		public int orderHelperPoint;

		[NonSerialized]
		public int orderHelperIterationDone;
	}

	/// <summary>
	/// Seven bytes: red, green, blue, specular, gloss and two texture slots. IsModified compares
	/// them with the field defaults 127, 127, 127, 50, 100, 0, 0.
	/// </summary>
	[Serializable]
	public class CustomMaterial
	{
		public bool IsModified()
		{
			return this.r != 127 || this.g != 127 || this.b != 127 || this.spec != 50 || this.gloss != 100 || this.tex1 != 0 || this.tex2 != 0;
		}

		public byte[] Serialize()
		{
			return new byte[]
			{
				this.r,
				this.g,
				this.b,
				this.spec,
				this.gloss,
				this.tex1,
				this.tex2
			};
		}

		/// <summary>
		/// Reads seven bytes from start in the order Serialize writes them and always returns 7.
		/// </summary>
		public int Deserialize(byte[] bytes, int start)
		{
			int offset = start;
			this.r = bytes[offset];
			this.g = bytes[offset + 1];
			this.b = bytes[offset + 2];
			this.spec = bytes[offset + 3];
			this.gloss = bytes[offset + 4];
			this.tex1 = bytes[offset + 5];
			this.tex2 = bytes[offset + 6];
			return 7;
		}

		public byte r = 127;

		public byte g = 127;

		public byte b = 127;

		public byte spec = 50;

		public byte gloss = 100;

		public byte tex1;

		public byte tex2;
	}

	/// <summary>
	/// A block of stairs stored as plain floats. position and rotation rebuild Unity types and
	/// replace NaN components with 0, and the getters write that replacement back into the fields.
	/// </summary>
	[Serializable]
	public class StairsInfo
	{
		public Vector3 position
		{
			get
			{
				if (float.IsNaN(this.positionX))
				{
					this.positionX = 0f;
				}
				if (float.IsNaN(this.positionY))
				{
					this.positionY = 0f;
				}
				if (float.IsNaN(this.positionZ))
				{
					this.positionZ = 0f;
				}
				return new Vector3(this.positionX, this.positionY, this.positionZ);
			}
			set
			{
				if (float.IsNaN(value.x))
				{
					value.x = 0f;
				}
				if (float.IsNaN(value.y))
				{
					value.y = 0f;
				}
				if (float.IsNaN(value.z))
				{
					value.z = 0f;
				}
				this.positionX = value.x;
				this.positionY = value.y;
				this.positionZ = value.z;
			}
		}

		/// <summary>
		/// Only yaw is kept: the setter stores the Euler Y angle and drops pitch and roll, and the
		/// getter rebuilds a pure Y rotation. A NaN w is replaced with 1 before the conversion.
		/// </summary>
		public Quaternion rotation
		{
			get
			{
				if (float.IsNaN(this.rotationY))
				{
					this.rotationY = 0f;
				}
				return Quaternion.Euler(0f, this.rotationY, 0f);
			}
			set
			{
				if (float.IsNaN(value.x))
				{
					value.x = 0f;
				}
				if (float.IsNaN(value.y))
				{
					value.y = 0f;
				}
				if (float.IsNaN(value.z))
				{
					value.z = 0f;
				}
				if (float.IsNaN(value.w))
				{
					value.w = 1f;
				}
				this.rotationY = value.eulerAngles.y;
			}
		}

		/// <summary>
		/// Compares every field except stairsID, with exact float equality; CopyTo also leaves the
		/// target's stairsID unchanged.
		/// </summary>
		public bool Equals(StairsInfo to)
		{
			return to.positionX == this.positionX && to.positionY == this.positionY && to.positionZ == this.positionZ && to.rotationY == this.rotationY && to.depth == this.depth && to.height == this.height && to.width == this.width && to.openUnder == this.openUnder && to.stairsMaterial == this.stairsMaterial && to.sideMaterial == this.sideMaterial && to.uvScaleStairs == this.uvScaleStairs && to.uvScaleWalls == this.uvScaleWalls;
		}

		public void CopyTo(StairsInfo to)
		{
			to.positionX = this.positionX;
			to.positionY = this.positionY;
			to.positionZ = this.positionZ;
			to.rotationY = this.rotationY;
			to.depth = this.depth;
			to.height = this.height;
			to.width = this.width;
			to.openUnder = this.openUnder;
			to.stairsMaterial = this.stairsMaterial;
			to.sideMaterial = this.sideMaterial;
			to.uvScaleStairs = this.uvScaleStairs;
			to.uvScaleWalls = this.uvScaleWalls;
		}

		public byte stairsID;

		public float positionX;

		public float positionY;

		public float positionZ;

		public float rotationY;

		/// <summary>
		/// A new stairs block is 5 deep, 3 high and 3 wide, uses material 1 on the steps and sides,
		/// and has a texture scale of 1.
		/// </summary>
		public float depth = 5f;

		public float height = 3f;

		public float width = 3f;

		public bool openUnder;

		public ushort stairsMaterial = 1;

		public ushort sideMaterial = 1;

		public float uvScaleStairs = 1f;

		public float uvScaleWalls = 1f;
	}

	/// <summary>
	/// Stores a full quaternion as four floats. NaN components become 0 and a NaN w becomes 1, so
	/// an all-NaN input yields the identity rotation.
	/// </summary>
	[Serializable]
	public class PlayerSpawn
	{
		public PlayerSpawn()
		{
			// Setting identity writes w = 1; without it, all four floats would be 0.
			this.rotation = Quaternion.identity;
		}

		public Vector3 position
		{
			get
			{
				if (float.IsNaN(this.positionX))
				{
					this.positionX = 0f;
				}
				if (float.IsNaN(this.positionY))
				{
					this.positionY = 0f;
				}
				if (float.IsNaN(this.positionZ))
				{
					this.positionZ = 0f;
				}
				return new Vector3(this.positionX, this.positionY, this.positionZ);
			}
			set
			{
				if (float.IsNaN(value.x))
				{
					value.x = 0f;
				}
				if (float.IsNaN(value.y))
				{
					value.y = 0f;
				}
				if (float.IsNaN(value.z))
				{
					value.z = 0f;
				}
				this.positionX = value.x;
				this.positionY = value.y;
				this.positionZ = value.z;
			}
		}

		public Quaternion rotation
		{
			get
			{
				if (float.IsNaN(this.rotationX))
				{
					this.rotationX = 0f;
				}
				if (float.IsNaN(this.rotationY))
				{
					this.rotationY = 0f;
				}
				if (float.IsNaN(this.rotationZ))
				{
					this.rotationZ = 0f;
				}
				if (float.IsNaN(this.rotationW))
				{
					this.rotationW = 1f;
				}
				return new Quaternion(this.rotationX, this.rotationY, this.rotationZ, this.rotationW);
			}
			set
			{
				if (float.IsNaN(value.x))
				{
					value.x = 0f;
				}
				if (float.IsNaN(value.y))
				{
					value.y = 0f;
				}
				if (float.IsNaN(value.z))
				{
					value.z = 0f;
				}
				if (float.IsNaN(value.w))
				{
					value.w = 1f;
				}
				this.rotationX = value.x;
				this.rotationY = value.y;
				this.rotationZ = value.z;
				this.rotationW = value.w;
			}
		}

		public float positionX;

		public float positionY;

		public float positionZ;

		public float rotationX;

		public float rotationY;

		public float rotationZ;

		public float rotationW;
	}

	/// <summary>
	/// One placed character, with its behaviour flags packed into settings and its weapon and
	/// shield packed into weapon.
	/// </summary>
	[Serializable]
	public class Character
	{
		/// <summary>
		/// The flags set here give settings 2 + 8 + 16 = 26: the character can be knocked down,
		/// drops its weapon on knockdown and can pick up weapons.
		/// </summary>
		public Character()
		{
			this.rotation = Quaternion.identity;
			this.AttackPlayerFirst = false;
			this.CanBeKnockedDown = true;
			this.SurvivesBrainDamage = false;
			this.DropsWeaponOnKnockdown = true;
			this.CanPickUpWeapons = true;
			this.ExplodesOnKills = false;
			this.RandomlyMoveBeforeCombat = false;
			this.UnbreakableBones = false;
		}

		/// <summary>
		/// Copies every field except id, which stays 0. rotation is assigned after bodyType, so the
		/// setter uses the encoding for the copied body type.
		/// </summary>
		public Character(Character character)
		{
			this.position = character.position;
			this.bodyType = character.bodyType;
			this.rotation = character.rotation;
			this.enemyType = character.enemyType;
			this.appearance = character.appearance;
			this.nonCombatAnimation = character.nonCombatAnimation;
			this.health = character.health;
			this.damageMultiplier = character.damageMultiplier;
			this.speedMultiplier = character.speedMultiplier;
			this.weapon = character.weapon;
			this.faction = character.faction;
			this.settings = character.settings;
			this.visionConeRange = character.visionConeRange;
			this.useVisionCone = character.useVisionCone;
			this.proximityTriggerRange = character.proximityTriggerRange;
			this.useProximityTrigger = character.useProximityTrigger;
			this.customHeadTexture = character.customHeadTexture;
			this.customBodyTexture = character.customBodyTexture;
			this.customScale = character.customScale;
			this.minScale = character.minScale;
			this.maxScale = character.maxScale;
		}

		public Vector3 position
		{
			get
			{
				if (float.IsNaN(this.positionX))
				{
					this.positionX = 0f;
				}
				if (float.IsNaN(this.positionY))
				{
					this.positionY = 0f;
				}
				if (float.IsNaN(this.positionZ))
				{
					this.positionZ = 0f;
				}
				return new Vector3(this.positionX, this.positionY, this.positionZ);
			}
			set
			{
				if (float.IsNaN(value.x))
				{
					value.x = 0f;
				}
				if (float.IsNaN(value.y))
				{
					value.y = 0f;
				}
				if (float.IsNaN(value.z))
				{
					value.z = 0f;
				}
				this.positionX = value.x;
				this.positionY = value.y;
				this.positionZ = value.z;
			}
		}

		/// <summary>
		/// For body types 8 and 10, rotationY holds no angle. Its 32 bits carry two 16-bit
		/// compressed directions, up in the high half and forward in the low half, reinterpreted as
		/// a float. Other body types store yaw in degrees. Reading or writing rotation while
		/// bodyType has a different value decodes or encodes the wrong format, so bodyType must be
		/// set first.
		/// </summary>
		public Quaternion rotation
		{
			get
			{
				if (this.bodyType == 8 || this.bodyType == 10)
				{
					if (float.IsNaN(this.rotationY))
					{
						this.rotationY = 0f;
					}
					int rotationBits = UGCLevel.Character.SingleToInt32Bits(this.rotationY);
					ushort upBits = (ushort)(rotationBits >> 16);
					ushort forwardBits = (ushort)(rotationBits & 65535);
					return Quaternion.LookRotation(JALVIRIOCompression.DecompressDirectionVectorFromUInt16(forwardBits), JALVIRIOCompression.DecompressDirectionVectorFromUInt16(upBits));
				}
				if (float.IsNaN(this.rotationY))
				{
					this.rotationY = 0f;
				}
				return Quaternion.Euler(0f, this.rotationY, 0f);
			}
			set
			{
				if (this.bodyType == 8 || this.bodyType == 10)
				{
					if (float.IsNaN(value.x))
					{
						value.x = 0f;
					}
					if (float.IsNaN(value.y))
					{
						value.y = 0f;
					}
					if (float.IsNaN(value.z))
					{
						value.z = 0f;
					}
					if (float.IsNaN(value.w))
					{
						value.w = 1f;
					}
					// Rotating the up and forward axes by the quaternion gives the two directions
					// that LookRotation rebuilds the rotation from in the getter.
					Vector3 upDirection = value * PrideTor.Vector3Up;
					Vector3 forwardDirection = value * PrideTor.Vector3Forward;
					ushort upBits = JALVIRIOCompression.CompressDirectionVectorToUInt16(upDirection);
					ushort forwardBits = JALVIRIOCompression.CompressDirectionVectorToUInt16(forwardDirection);
					int rotationBits = upBits << 16 | forwardBits;
					this.rotationY = UGCLevel.Character.Int32BitsToSingle(rotationBits);
					return;
				}
				if (float.IsNaN(value.x))
				{
					value.x = 0f;
				}
				if (float.IsNaN(value.y))
				{
					value.y = 0f;
				}
				if (float.IsNaN(value.z))
				{
					value.z = 0f;
				}
				if (float.IsNaN(value.w))
				{
					value.w = 1f;
				}
				this.rotationY = value.eulerAngles.y;
			}
		}

		/// <summary>
		/// Reinterprets the float's bits as an int with no numeric conversion. Int32BitsToSingle
		/// does the reverse, which lets packed direction bits be stored in the float field
		/// rotationY.
		/// </summary>
		public static unsafe int SingleToInt32Bits(float value)
		{
			return *(int*)(&value);
		}

		public static unsafe float Int32BitsToSingle(int value)
		{
			return *(float*)(&value);
		}

		/// <summary>
		/// Weapon is the low 10 bits of weapon, values 0 to 1023; Shield is the high 6 bits, values
		/// 0 to 63. Example: weapon 5 with shield 3 is stored as 3 &lt;&lt; 10 | 5 = 3077.
		/// </summary>
		public ushort Weapon
		{
			get
			{
				return (ushort)(this.weapon & 1023);
			}
			set
			{
				this.weapon = (ushort)((this.weapon & 64512) | value);
			}
		}

		public ushort Shield
		{
			get
			{
				return (ushort)((this.weapon & 64512) >> 10);
			}
			set
			{
				this.weapon = (ushort)((this.weapon & 1023) | value << 10);
			}
		}

		/// <summary>
		/// Flag bits work as in ZoneState, from AttackPlayerFirst at bit 0 to UnbreakableBones at
		/// bit 7.
		/// </summary>
		public bool AttackPlayerFirst
		{
			get
			{
				return (this.settings & 1) == 1;
			}
			set
			{
				if (value)
				{
					this.settings |= 1;
					return;
				}
				this.settings = ((byte)(this.settings & 254));
			}
		}

		public bool CanBeKnockedDown
		{
			get
			{
				return (this.settings & 2) == 2;
			}
			set
			{
				if (value)
				{
					this.settings |= 2;
					return;
				}
				this.settings = ((byte)(this.settings & 253));
			}
		}

		public bool SurvivesBrainDamage
		{
			get
			{
				return (this.settings & 4) == 4;
			}
			set
			{
				if (value)
				{
					this.settings |= 4;
					return;
				}
				this.settings = ((byte)(this.settings & 251));
			}
		}

		public bool DropsWeaponOnKnockdown
		{
			get
			{
				return (this.settings & 8) == 8;
			}
			set
			{
				if (value)
				{
					this.settings |= 8;
					return;
				}
				this.settings = ((byte)(this.settings & 247));
			}
		}

		public bool CanPickUpWeapons
		{
			get
			{
				return (this.settings & 16) == 16;
			}
			set
			{
				if (value)
				{
					this.settings |= 16;
					return;
				}
				this.settings = ((byte)(this.settings & 239));
			}
		}

		public bool ExplodesOnKills
		{
			get
			{
				return (this.settings & 32) == 32;
			}
			set
			{
				if (value)
				{
					this.settings |= 32;
					return;
				}
				this.settings = ((byte)(this.settings & 223));
			}
		}

		public bool RandomlyMoveBeforeCombat
		{
			get
			{
				return (this.settings & 64) == 64;
			}
			set
			{
				if (value)
				{
					this.settings |= 64;
					return;
				}
				this.settings = ((byte)(this.settings & 191));
			}
		}

		public bool UnbreakableBones
		{
			get
			{
				return (this.settings & 128) == 128;
			}
			set
			{
				if (value)
				{
					this.settings |= 128;
					return;
				}
				this.settings = ((byte)(this.settings & 127));
			}
		}

		public const float MinScaleForCharacters = 0.5f;

		public const float MaxScaleForCharacters = 4f;

		public const byte BodyType_Normal = 0;

		public const byte BodyType_BigGuy = 1;

		public const byte BodyType_Muscle = 2;

		public byte id;

		public float positionX;

		public float positionY;

		public float positionZ;

		public float rotationY;

		public ushort enemyType;

		public byte bodyType;

		public ushort appearance;

		public ushort nonCombatAnimation;

		public float health;

		public float damageMultiplier;

		public float speedMultiplier;

		public ushort weapon;

		public byte faction;

		public byte settings;

		/// <summary>
		/// These NonSerialized fields are left out of the BinaryFormatter stream that
		/// SerializeToByteArray writes.
		/// </summary>
		[NonSerialized]
		public float visionConeRange = 20f;

		[NonSerialized]
		public bool useVisionCone;

		[NonSerialized]
		public float proximityTriggerRange = 5f;

		[NonSerialized]
		public bool useProximityTrigger;

		[NonSerialized]
		public byte customHeadTexture = byte.MaxValue;

		[NonSerialized]
		public byte customBodyTexture = byte.MaxValue;

		[NonSerialized]
		public byte customScale;

		[NonSerialized]
		public float minScale = 0.925f;

		[NonSerialized]
		public float maxScale = 1.03f;
	}

	[Serializable]
	public class Spawner
	{
	}

	/// <summary>
	/// Snapshot of the level for the undo and redo stacks: the BinaryFormatter bytes of the level
	/// plus the separately serialized version2Extra and version4Extra.
	/// </summary>
	public struct UndoState
	{
		public UndoState(UGCLevel ugcLevel, ushort undoCounter)
		{
			// Sets version to 8 on the live level before serializing. RevertState and the step
			// methods later pass that version to the extras' deserializers, because
			// DeserializeFromByteArray leaves version unchanged.
			ugcLevel.version = 8;
			this.levelBytes = ugcLevel.SerializeToByteArray();
			if (ugcLevel.version2Extra == null)
			{
				ugcLevel.version2Extra = new UGCLevelVersion2Extra();
			}
			if (ugcLevel.version4Extra == null)
			{
				ugcLevel.version4Extra = new UGCLevelVersion4Extra();
			}
			this.version2ExtraBytes = ugcLevel.version2Extra.SerializeToByteArray();
			this.version4ExtraBytes = ugcLevel.version4Extra.SerializeToByteArray(ugcLevel);
			this.undoStateNumber = undoCounter;
		}

		/// <summary>
		/// Size in bytes that is added to undoStackSize: two bytes for undoStateNumber plus the
		/// three arrays, or 0 for a default UndoState that has no level bytes.
		/// </summary>
		public int Length
		{
			get
			{
				if (this.levelBytes == null)
				{
					return 0;
				}
				return 2 + this.levelBytes.Length + ((this.version2ExtraBytes != null) ? this.version2ExtraBytes.Length : 0) + ((this.version4ExtraBytes != null) ? this.version4ExtraBytes.Length : 0);
			}
		}

		public byte[] levelBytes;

		public byte[] version2ExtraBytes;

		public byte[] version4ExtraBytes;

		public ushort undoStateNumber;
	}

	public const ushort StartCustomMaterialsIndex = 10000;

	public byte colorGrading;

	public byte sky;

	public byte gameMode;

	[NonSerialized]
	public string levelName = "Unnamed Level";

	public List<RoomState> roomStates = new List<RoomState>();

	public List<PlatformState> platformStates = new List<PlatformState>();

	public List<ZoneState> zoneStates = new List<ZoneState>();

	public List<StairsInfo> stairs = new List<StairsInfo>();

	public List<LevelEditorProp> props = new List<LevelEditorProp>();

	public List<LevelEditorWeapon> weapons = new List<LevelEditorWeapon>();

	public List<Character> characters = new List<Character>();

	/// <summary>
	/// Always four entries; the constructor and DeserializeFromByteArray resize and fill the array.
	/// </summary>
	public PlayerSpawn[] playerSpawns = new PlayerSpawn[4];

	public byte ambientR = byte.MaxValue;

	public byte ambientG = byte.MaxValue;

	public byte ambientB = byte.MaxValue;

	public byte fogR = 150;

	public byte fogG = 150;

	public byte fogB = 150;

	[NonSerialized]
	public bool approvedForOtherPlatforms = true;

	/// <summary>
	/// One bit for each possible ushort ID, so 8192 bytes hold 65536 bits, and a set bit marks an
	/// ID taken by a prop or weapon. It is a serialized field, so it is also written into every
	/// undo snapshot.
	/// </summary>
	private byte[] availablePropIDsBitmask = new byte[PropIDBitmaskArrayLength];

	/// <summary>
	/// The extras are NonSerialized, so the level bytes never contain them; UndoState serializes
	/// them separately. The properties from ugcLevelBytesLength through parentChildRelationships
	/// forward to them.
	/// </summary>
	[NonSerialized]
	public UGCLevelVersion2Extra version2Extra = new UGCLevelVersion2Extra();

	[NonSerialized]
	public UGCLevelVersion4Extra version4Extra = new UGCLevelVersion4Extra();

	/// <summary>
	/// After DoRecordState, previousStates has the current state on top. nextStates holds the
	/// states BackOneState stepped away from, for ForwardOneState to restore.
	/// </summary>
	[NonSerialized]
	public Stack<UndoState> previousStates = new Stack<UndoState>();

	[NonSerialized]
	public Stack<UndoState> nextStates = new Stack<UndoState>();

	[NonSerialized]
	public bool changed;

	[NonSerialized]
	public bool recreate;

	[NonSerialized]
	public byte version;

	[NonSerialized]
	public string md5Hash;

	[NonSerialized]
	public Texture2D previewImage;

	[NonSerialized]
	public bool hasHadStateChange;

	/// <summary>
	/// These limits are 50 MiB and 40 MiB. Once undoStackSize passes the first, DoRecordState keeps
	/// only the newest snapshots that total less than the second.
	/// </summary>
	private const int MaxUndoStackSize = 52428800;

	private const int ResizeUndoStackSize = 41943040;

	[NonSerialized]
	public ulong undoStackSize;

	[NonSerialized]
	public ushort undoCounter;

	private const int PropIDBitmaskArrayLength = 8192;

	/// <summary>
	/// Four of the five game-mode properties are inverted, meaning the option is on while its bit
	/// is clear. A gameMode of 0 turns on all-kill, end zone, friends turn and enemy fall damage.
	/// GameModePlayerFallDamage, at bit 3, is on only when its bit is set. Example: gameMode 9
	/// turns all-kill off and player fall damage on.
	/// </summary>
	public bool GameModeAllKill
	{
		get
		{
			return (this.gameMode & 1) == 0;
		}
		set
		{
			if (!value)
			{
				this.gameMode |= 1;
				return;
			}
			this.gameMode = ((byte)(this.gameMode & 254));
		}
	}

	public bool GameModeEndZone
	{
		get
		{
			return (this.gameMode & 2) == 0;
		}
		set
		{
			if (!value)
			{
				this.gameMode |= 2;
				return;
			}
			this.gameMode = ((byte)(this.gameMode & 253));
		}
	}

	public bool GameModeFriendsTurn
	{
		get
		{
			return (this.gameMode & 4) == 0;
		}
		set
		{
			if (!value)
			{
				this.gameMode |= 4;
				return;
			}
			this.gameMode = ((byte)(this.gameMode & 251));
		}
	}

	public bool GameModePlayerFallDamage
	{
		get
		{
			return (this.gameMode & 8) == 8;
		}
		set
		{
			if (value)
			{
				this.gameMode |= 8;
				return;
			}
			this.gameMode = ((byte)(this.gameMode & 247));
		}
	}

	public bool GameModeEnemyFallDamage
	{
		get
		{
			return (this.gameMode & 16) == 0;
		}
		set
		{
			if (!value)
			{
				this.gameMode |= 16;
				return;
			}
			this.gameMode = ((byte)(this.gameMode & 239));
		}
	}

	/// <summary>
	/// These forward to version2Extra, so the values live outside the BinaryFormatter stream and
	/// are restored through version2Extra's own deserializer.
	/// </summary>
	public ushort ugcLevelBytesLength
	{
		get
		{
			return this.version2Extra.ugcLevelBytesLength;
		}
		set
		{
			this.version2Extra.ugcLevelBytesLength = value;
		}
	}

	public ushort buildID
	{
		get
		{
			return this.version2Extra.buildID;
		}
		set
		{
			this.version2Extra.buildID = value;
		}
	}

	public byte playerTexture
	{
		get
		{
			return this.version2Extra.playerTexture;
		}
		set
		{
			this.version2Extra.playerTexture = value;
		}
	}

	public byte musicMode
	{
		get
		{
			return this.version2Extra.musicMode;
		}
		set
		{
			this.version2Extra.musicMode = value;
		}
	}

	public byte enemyTriggerMode
	{
		get
		{
			return this.version2Extra.enemyTriggerMode;
		}
		set
		{
			this.version2Extra.enemyTriggerMode = value;
		}
	}

	public byte levelEndMode
	{
		get
		{
			return this.version2Extra.levelEndMode;
		}
		set
		{
			this.version2Extra.levelEndMode = value;
		}
	}

	public List<UGCExtraObjectInfo> propData
	{
		get
		{
			return this.version4Extra.propData;
		}
		set
		{
			this.version4Extra.propData = value;
		}
	}

	public List<LogicConnection> logicConnections
	{
		get
		{
			return this.version4Extra.logicConnections;
		}
		set
		{
			this.version4Extra.logicConnections = value;
		}
	}

	public byte preCombatMusic;

	public byte combatMusic;

	public List<CustomMaterial> customMaterials
	{
		get
		{
			return this.version4Extra.customMaterials;
		}
		set
		{
			this.version4Extra.customMaterials = value;
		}
	}

	public UGCCustomCharacterTextures[] customCharacterTextures
	{
		get
		{
			return this.version4Extra.customCharacterTextures;
		}
		set
		{
			this.version4Extra.customCharacterTextures = value;
		}
	}

	public UGCLevelCustomAppearanceData[] customAppearanceData
	{
		get
		{
			return this.version4Extra.customAppearanceData;
		}
		set
		{
			this.version4Extra.customAppearanceData = value;
		}
	}

	public List<ParentChildRelationship> parentChildRelationships
	{
		get
		{
			return this.version4Extra.parentChildRelationships;
		}
		set
		{
			this.version4Extra.parentChildRelationships = value;
		}
	}

	/// <summary>
	/// The array initializer has already made four null slots, so the loop gives each slot a spawn:
	/// the first at the origin, the others at (-1.5, 0, -0.5), (1.5, 0, -0.5) and (0, 0, -1.5).
	/// </summary>
	public UGCLevel()
	{
		if (this.playerSpawns == null)
		{
			this.playerSpawns = new PlayerSpawn[4];
		}
		else if (this.playerSpawns.Length != 4)
		{
			Array.Resize<PlayerSpawn>(ref this.playerSpawns, 4);
		}
		for (int i = 0; i < 4; i++)
		{
			if (this.playerSpawns[i] == null)
			{
				this.playerSpawns[i] = new PlayerSpawn();
				if (i == 0)
				{
					this.playerSpawns[i].position = new Vector3(0f, 0f, 0f);
				}
				else if (i == 1)
				{
					this.playerSpawns[i].position = new Vector3(-1.5f, 0f, -0.5f);
				}
				else if (i == 2)
				{
					this.playerSpawns[i].position = new Vector3(1.5f, 0f, -0.5f);
				}
				else if (i == 3)
				{
					this.playerSpawns[i].position = new Vector3(0f, 0f, -1.5f);
				}
			}
		}
		this.version = 8;
	}

	/// <summary>
	/// Only flags a pending change; DoRecordState takes the snapshot, so several RecordState calls
	/// before it produce one undo entry.
	/// </summary>
	public void RecordState()
	{
		this.hasHadStateChange = true;
	}

	/// <summary>
	/// Clears the redo history, pushes a snapshot of the current state and adds its Length to
	/// undoStackSize. Past 50 MiB the stack is rebuilt. ToArray lists newest first; states are kept
	/// from the newest back until the total would reach 40 MiB, then pushed back oldest first so
	/// the newest is on top again. Example: with 15 MiB snapshots, two are kept (30 MiB); a third
	/// would make 45 MiB, so it and all older ones are dropped.
	/// </summary>
	public void DoRecordState()
	{
		this.hasHadStateChange = false;
		LevelEditor.UnsavedChanges = true;
		this.nextStates.Clear();
		UndoState undoState = new UndoState(this, this.undoCounter);
		this.undoStackSize += (ulong)((long)undoState.Length);
		this.undoCounter += 1;
		this.previousStates.Push(undoState);
		if (this.undoStackSize > 52428800UL)
		{
			Debug.Log("Undo stack is too large. Removing early entries.");
			UndoState[] oldStates = this.previousStates.ToArray();
			List<UndoState> keptStates = new List<UndoState>();
			this.previousStates.Clear();
			this.undoStackSize = 0UL;
			int stateCount = oldStates.Length;
			for (int i = 0; i < stateCount; i++)
			{
				undoState = oldStates[i];
				this.undoStackSize += (ulong)((long)undoState.Length);
				if (this.undoStackSize >= 41943040UL)
				{
					this.undoStackSize -= (ulong)((long)undoState.Length);
					break;
				}
				keptStates.Add(undoState);
			}
			for (int j = keptStates.Count - 1; j >= 0; j--)
			{
				this.previousStates.Push(keptStates[j]);
			}
		}
		RuntimeEditorApplication.RequiresUpdate = true;
	}

	/// <summary>
	/// Returns the first connection whose fromProp equals id. When createIfNew is set and nothing
	/// matches, a default connection is added to logicConnections; otherwise the result can be
	/// null.
	/// </summary>
	public LogicConnection GetLogicConnectionForProp(ushort id, bool createIfNew)
	{
		LogicConnection logicConnection = null;
		int count = this.logicConnections.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.logicConnections[i].fromProp == id)
			{
				logicConnection = this.logicConnections[i];
				break;
			}
		}
		if (logicConnection == null & createIfNew)
		{
			logicConnection = new LogicConnection();
			logicConnection.fromProp = id;
			this.logicConnections.Add(logicConnection);
		}
		return logicConnection;
	}

	/// <summary>
	/// Removes only the first matching connection and reports whether one was found.
	/// </summary>
	public bool RemoveLogicConnectionForProp(ushort propId)
	{
		bool result = false;
		int count = this.logicConnections.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.logicConnections[i].fromProp == propId)
			{
				this.logicConnections.RemoveAt(i);
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Removes every occurrence of the prop from each connection's target list. After each
	/// RemoveAt, j and propCount step back so the element that moved into slot j is checked too.
	/// </summary>
	public void RemovePropFromLogicConnections(ushort propId)
	{
		int connectionCount = this.logicConnections.Count;
		for (int i = 0; i < connectionCount; i++)
		{
			int propCount = this.logicConnections[i].props.Count;
			for (int j = 0; j < propCount; j++)
			{
				if (this.logicConnections[i].props[j] == propId)
				{
					this.logicConnections[i].props.RemoveAt(j);
					j--;
					propCount--;
				}
			}
		}
	}

	/// <summary>
	/// Same removal for characters. spawners is not touched, so the flag byte in spawners[0] is
	/// unaffected.
	/// </summary>
	public void RemoveCharacterFromLogicConnections(byte characterId)
	{
		int connectionCount = this.logicConnections.Count;
		for (int i = 0; i < connectionCount; i++)
		{
            int characterCount = this.logicConnections[i].characters.Count;
			for (int k = 0; k < characterCount; k++)
			{
				if (this.logicConnections[i].characters[k] == characterId)
				{
					this.logicConnections[i].characters.RemoveAt(k);
					k--;
					characterCount--;
				}
			}
		}
	}

	/// <summary>
	/// Removes connections whose fromProp matches no entry in props, and any later connection that
	/// repeats a fromProp already seen. For the rest, it drops target props that
	/// LevelEditor.GetPropOrWeaponFromID cannot find and characters whose ID is not in characters.
	/// After each RemoveAt, the index steps back so the loop stays on the entry that slid into that
	/// slot.
	/// </summary>
	public void CleanUpLogicConnections()
	{
		int propCount = this.props.Count;
		int connectionCount = this.logicConnections.Count;
		List<ushort> seenFromProps = new List<ushort>();
		for (int i = 0; i < connectionCount; i++)
		{
			bool isDuplicate = false;
			bool fromPropExists = false;
			ushort fromProp = this.logicConnections[i].fromProp;
			for (int j = 0; j < propCount; j++)
			{
				if (this.props[j].id == fromProp)
				{
					fromPropExists = true;
					if (seenFromProps.Contains(fromProp))
					{
						isDuplicate = true;
						break;
					}
					seenFromProps.Add(fromProp);
					break;
				}
			}
			if (!fromPropExists || isDuplicate)
			{
				this.logicConnections.RemoveAt(i);
				i--;
				connectionCount--;
			}
			else
			{
				int connectedPropCount = this.logicConnections[i].props.Count;
				int connectedCharacterCount = this.logicConnections[i].characters.Count;
				for (int k = 0; k < connectedPropCount; k++)
				{
					if (LevelEditor.GetPropOrWeaponFromID(this, this.logicConnections[i].props[k]) == null)
					{
						this.logicConnections[i].props.RemoveAt(k);
						k--;
						connectedPropCount--;
					}
				}
				int characterCount = this.characters.Count;
				for (int l = 0; l < connectedCharacterCount; l++)
				{
					bool characterMissing = true;
					byte connectedCharacterId = this.logicConnections[i].characters[l];
					for (int m = 0; m < characterCount; m++)
					{
						if (this.characters[m].id == connectedCharacterId)
						{
							characterMissing = (this.characters[m] == null);
							break;
						}
					}
					if (characterMissing)
					{
						this.logicConnections[i].characters.RemoveAt(l);
						l--;
						connectedCharacterCount--;
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks up the extra settings for one object by index. In the editor, while
	/// LevelEditorPlay.Instance is null, a found entry whose default-value ID differs from the one
	/// for weaponTypeId and propTypeId is rebuilt with RecreateFor; during play it is returned
	/// unchanged. With no match, createIfNew adds a new entry if UGCExtraItemInfo.Defaults has the
	/// key and yields null if not. During play, returnDefaultsOnFail returns a new entry that is
	/// not added to propData.
	/// </summary>
	public UGCExtraObjectInfo GetExtraObjectInfoForProp(ushort id, int weaponTypeId, int propTypeId = -1, bool createIfNew = false, bool returnDefaultsOnFail = true)
	{
		UGCExtraObjectInfo ugcextraObjectInfo = null;
		int count = this.propData.Count;
		int i = 0;
		while (i < count)
		{
			if (this.propData[i].index == id)
			{
				ugcextraObjectInfo = this.propData[i];
				if (LevelEditorPlay.Instance != null)
				{
					break;
				}
				uint defaultValueId = UGCExtraItemInfo.GetDefaultValueId(weaponTypeId, propTypeId);
				if (ugcextraObjectInfo.GetDefaultValueId() == defaultValueId)
				{
					break;
				}
				ugcextraObjectInfo.RecreateFor(defaultValueId, UGCExtraItemInfo.Defaults[defaultValueId]);
				break;
			}
			else
			{
				i++;
			}
		}
		if (ugcextraObjectInfo == null & createIfNew)
		{
			uint newDefaultValueId = UGCExtraItemInfo.GetDefaultValueId(weaponTypeId, propTypeId);
			UGCExtraObjectInfo ugcextraItemInfo;
			if (UGCExtraItemInfo.Defaults.TryGetValue(newDefaultValueId, out ugcextraItemInfo))
			{
				ugcextraObjectInfo = new UGCExtraObjectInfo(newDefaultValueId, UGCExtraItemInfo.Defaults[newDefaultValueId]);
				ugcextraObjectInfo.index = id;
				this.propData.Add(ugcextraObjectInfo);
			}
			else
			{
				ugcextraObjectInfo = null;
			}
		}
		else if (ugcextraObjectInfo == null & returnDefaultsOnFail && LevelEditorPlay.Instance != null)
		{
			uint fallbackDefaultValueId = UGCExtraItemInfo.GetDefaultValueId(weaponTypeId, propTypeId);
			ugcextraObjectInfo = new UGCExtraObjectInfo(fallbackDefaultValueId, UGCExtraItemInfo.Defaults[fallbackDefaultValueId]);
			ugcextraObjectInfo.index = id;
		}
		return ugcextraObjectInfo;
	}

	public void RemoveExtraObjectInfoForProp(ushort propId)
	{
		int count = this.propData.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.propData[i].index == propId)
			{
				this.propData.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>
	/// Linear search that returns null when no room has the ID, including for 255.
	/// </summary>
	public RoomState GetRoomFromID(byte roomId)
	{
		int count = this.roomStates.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.roomStates[i].roomID == roomId)
			{
				return this.roomStates[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Tries IDs from 0 upward and rescans the list after each clash, so it returns the lowest free
	/// ID. On reaching 254 it shows a warning, sets success to false and returns 0, so IDs 254 and
	/// 255 are never issued. Example: rooms with IDs 0, 1 and 3 give 2.
	/// </summary>
	public byte GetNewRoomID(out bool success)
	{
		byte candidateId = 0;
		bool idIsFree = false;
		int count = this.roomStates.Count;
		while (!idIsFree)
		{
			if (candidateId == 254)
			{
				Debug.Log("Reached Room limit");
				LevelEditorUI.WarningText("Reached Room limit");
				success = false;
				return 0;
			}
			idIsFree = true;
			for (int i = 0; i < count; i++)
			{
				if (this.roomStates[i].roomID == candidateId)
				{
					idIsFree = false;
					candidateId += 1;
					break;
				}
			}
		}
		success = true;
		return candidateId;
	}

	/// <summary>
	/// Same lowest-free-ID search over platforms, with the same limit of 254.
	/// </summary>
	public byte GetNewPlatformID(out bool success)
	{
		byte candidateId = 0;
		bool idIsFree = false;
		int count = this.platformStates.Count;
		while (!idIsFree)
		{
			if (candidateId == 254)
			{
				Debug.Log("Reached Platform limit");
				LevelEditorUI.WarningText("Reached Platform limit");
				success = false;
				return 0;
			}
			idIsFree = true;
			for (int i = 0; i < count; i++)
			{
				if (this.platformStates[i].platformID == candidateId)
				{
					idIsFree = false;
					candidateId += 1;
					break;
				}
			}
		}
		success = true;
		return candidateId;
	}

	/// <summary>
	/// Same lowest-free-ID search over logic zones, with the same limit of 254.
	/// </summary>
	public byte GetNewZoneID(out bool success)
	{
		byte candidateId = 0;
		bool idIsFree = false;
		int count = this.zoneStates.Count;
		while (!idIsFree)
		{
			if (candidateId == 254)
			{
				Debug.Log("Reached Logic Zone limit");
				LevelEditorUI.WarningText("Reached Logic Zone limit");
				success = false;
				return 0;
			}
			idIsFree = true;
			for (int i = 0; i < count; i++)
			{
				if (this.zoneStates[i].zoneID == candidateId)
				{
					idIsFree = false;
					candidateId += 1;
					break;
				}
			}
		}
		success = true;
		return candidateId;
	}

	/// <summary>
	/// Same lowest-free-ID search over stairs, with the same limit of 254.
	/// </summary>
	public byte GetNewStairsID(out bool success)
	{
		byte candidateId = 0;
		bool idIsFree = false;
		int count = this.stairs.Count;
		while (!idIsFree)
		{
			if (candidateId == 254)
			{
				Debug.Log("Reached Stair limit");
				LevelEditorUI.WarningText("Reached Stair limit");
				success = false;
				return 0;
			}
			idIsFree = true;
			for (int i = 0; i < count; i++)
			{
				if (this.stairs[i].stairsID == candidateId)
				{
					idIsFree = false;
					candidateId += 1;
					break;
				}
			}
		}
		success = true;
		return candidateId;
	}

	/// <summary>
	/// Marks every prop and weapon ID as free.
	/// </summary>
	public void FreeAllPropIDs()
	{
		for (int i = 0; i < PropIDBitmaskArrayLength; i++)
		{
			this.availablePropIDsBitmask[i] = 0;
		}
	}

	/// <summary>
	/// Clears the ID's bit, which is bit id % 8 of byte id / 8. Example: ID 1234 is bit 2 of byte
	/// 154.
	/// </summary>
	public void FreePropID(ushort id)
	{
		int bitIndex = id % 8;
		int byteIndex = (id - bitIndex) / 8;
		this.availablePropIDsBitmask[byteIndex] &= (byte)(~(byte)(1 << bitIndex));
	}

	/// <summary>
	/// Starts at ID 256, so lower IDs are never issued, and skips each bitmask byte that is full.
	/// It then scans the bits of the first byte that has a free bit and marks the first free one as
	/// taken. The scan stops before 65023, so the highest ID it can return is 65022; if no bit
	/// below that is free in the byte reached, fail is true and 0 is returned.
	/// </summary>
	public ushort GetNewPropID(out bool fail)
	{
		ushort candidateId = 256;
		int bitIndex = 0;
		int byteIndex = candidateId / 8;
		byte maskByte = this.availablePropIDsBitmask[byteIndex];
		while (maskByte == 255)
		{
			candidateId += 8;
			byteIndex++;
			maskByte = this.availablePropIDsBitmask[byteIndex];
		}
		int searchEnd = Mathf.Min(candidateId + 8, 65023);
		while (candidateId < searchEnd)
		{
			byte bitMask = (byte)(1 << bitIndex);
			if ((maskByte & bitMask) == 0)
			{
				this.availablePropIDsBitmask[byteIndex] |= bitMask;
				fail = false;
				return candidateId;
			}
			bitIndex++;
			candidateId += 1;
		}
		fail = true;
		return 0;
	}

	/// <summary>
	/// Lowest free character ID; the limit here is 255, so IDs 0 to 254 can be issued.
	/// </summary>
	public byte GetNewCharacterID(out bool success)
	{
		byte candidateId = 0;
		bool idIsFree = false;
		int count = this.characters.Count;
		while (!idIsFree)
		{
			if (candidateId == 255)
			{
				Debug.Log("Hit Character Limit");
				LevelEditorUI.WarningText("Reached character limit");
				success = false;
				return 0;
			}
			idIsFree = true;
			for (int i = 0; i < count; i++)
			{
				if (this.characters[i].id == candidateId)
				{
					idIsFree = false;
					candidateId += 1;
					break;
				}
			}
		}
		success = true;
		return candidateId;
	}

	public Character GetCharacterFromID(byte id)
	{
		int count = this.characters.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.characters[i].id == id)
			{
				return this.characters[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Clears the object's parent flag. If the object has a group, it sets isChild to false on each
	/// child, deletes the group and returns at once. ProcessParentChildRelationships runs only when
	/// no group was found. Every child ID must resolve to an object, because the lookup result is
	/// used directly.
	/// </summary>
	public void ClearChildrenFromParent(ushort propId)
	{
		LevelEditorObject propOrWeaponFromID = LevelEditor.GetPropOrWeaponFromID(this, propId);
		propOrWeaponFromID.isParent = false;
		int count = this.parentChildRelationships.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.parentChildRelationships[i].parentProp == propId)
			{
				for (int j = 0; j < this.parentChildRelationships[i].childProps.Count; j++)
				{
					LevelEditor.GetPropOrWeaponFromID(this, this.parentChildRelationships[i].childProps[j]).isChild = false;
				}
				this.parentChildRelationships.RemoveAt(i);
				return;
			}
		}
		this.ProcessParentChildRelationships();
	}

	/// <summary>
	/// Joins two objects under one parent, chosen in this order: A if it follows a waypoint and is
	/// attached to one, else B if it does, else B if only B follows waypoints, else A if A already
	/// leads a group, else B. When both objects lead groups, CombineGroups merges the groups
	/// instead.
	/// </summary>
	public LevelEditorObject SetChildParentRelationship(LevelEditorObject objectA, LevelEditorObject objectB)
	{
		if (objectA.isParent && objectB.isParent)
		{
			return this.CombineGroups(objectA, objectB);
		}
		bool aIsWaypointFollower;
		bool aIsAttachedToWaypoint;
		UGCLevel.IsObjectAWaypointFollowerAndAttachedToAWaypoint(this, objectA, out aIsWaypointFollower, out aIsAttachedToWaypoint);
		bool bIsWaypointFollower;
		bool bIsAttachedToWaypoint;
		UGCLevel.IsObjectAWaypointFollowerAndAttachedToAWaypoint(this, objectB, out bIsWaypointFollower, out bIsAttachedToWaypoint);
		LevelEditorObject parentObject;
		LevelEditorObject childObject;
		if (aIsWaypointFollower && aIsAttachedToWaypoint)
		{
			parentObject = objectA;
			childObject = objectB;
		}
		else if (bIsWaypointFollower && bIsAttachedToWaypoint)
		{
			parentObject = objectB;
			childObject = objectA;
		}
		else if (bIsWaypointFollower && !aIsWaypointFollower)
		{
			parentObject = objectB;
			childObject = objectA;
		}
		else if (objectA.isParent)
		{
			parentObject = objectA;
			childObject = objectB;
		}
		else
		{
			parentObject = objectB;
			childObject = objectA;
		}
		// If the chosen child already led a group, that group is remembered so its members can
		// move under the new parent.
		int count = this.parentChildRelationships.Count;
		UGCLevel.ParentChildRelationship childGroup = null;
		if (childObject.isParent)
		{
			for (int i = 0; i < count; i++)
			{
				if (this.parentChildRelationships[i].parentProp == childObject.id)
				{
					childGroup = this.parentChildRelationships[i];
				}
			}
		}
		ushort parentId = parentObject.id;
		childObject.isChild = true;
		childObject.parentID = parentId;
		parentObject.isParent = true;
		bool addedToParentGroup = false;
		// The child joins the parent's first group that does not already list it. If no group
		// takes it, a new group is created, and the child's old group is merged into it: members
		// that still resolve to objects are added once and pointed at the new parent.
		for (int j = 0; j < count; j++)
		{
			if (this.parentChildRelationships[j].parentProp == parentId && !this.parentChildRelationships[j].childProps.Contains(childObject.id))
			{
				this.parentChildRelationships[j].childProps.Add(childObject.id);
				addedToParentGroup = true;
				break;
			}
		}
		if (!addedToParentGroup)
		{
			UGCLevel.ParentChildRelationship newGroup = new UGCLevel.ParentChildRelationship();
			newGroup.parentProp = parentId;
			if (newGroup.childProps == null)
			{
				newGroup.childProps = new List<ushort>(10);
			}
			newGroup.childProps.Add(childObject.id);
			this.parentChildRelationships.Add(newGroup);
			if (childGroup != null)
			{
				this.parentChildRelationships.Remove(childGroup);
				for (int k = 0; k < childGroup.childProps.Count; k++)
				{
					LevelEditorObject propOrWeaponFromID = LevelEditor.GetPropOrWeaponFromID(this, childGroup.childProps[k]);
					if (propOrWeaponFromID != null)
					{
						if (!newGroup.childProps.Contains(childGroup.childProps[k]))
						{
							newGroup.childProps.Add(childGroup.childProps[k]);
						}
						propOrWeaponFromID.parentID = parentId;
					}
				}
			}
		}
		this.ProcessParentChildRelationships();
		return parentObject;
	}

	/// <summary>
	/// Merges two group leaders. The parent is picked by the same waypoint rules as
	/// SetChildParentRelationship, falling back to A. The child stops being a parent, and its
	/// group's members that resolve to objects move into the parent's group. Both objects must
	/// already have a group, because both lookups are used without null checks.
	/// </summary>
	public LevelEditorObject CombineGroups(LevelEditorObject objectA, LevelEditorObject objectB)
	{
		bool aIsWaypointFollower;
		bool aIsAttachedToWaypoint;
		UGCLevel.IsObjectAWaypointFollowerAndAttachedToAWaypoint(this, objectA, out aIsWaypointFollower, out aIsAttachedToWaypoint);
		bool bIsWaypointFollower;
		bool bIsAttachedToWaypoint;
		UGCLevel.IsObjectAWaypointFollowerAndAttachedToAWaypoint(this, objectB, out bIsWaypointFollower, out bIsAttachedToWaypoint);
		LevelEditorObject parentObject;
		LevelEditorObject childObject;
		if (aIsWaypointFollower && aIsAttachedToWaypoint)
		{
			parentObject = objectA;
			childObject = objectB;
		}
		else if (bIsWaypointFollower && bIsAttachedToWaypoint)
		{
			parentObject = objectB;
			childObject = objectA;
		}
		else if (bIsWaypointFollower && !aIsWaypointFollower)
		{
			parentObject = objectB;
			childObject = objectA;
		}
		else
		{
			parentObject = objectA;
			childObject = objectB;
		}
		ushort parentId = parentObject.id;
		ushort childId = childObject.id;
		childObject.isChild = true;
		childObject.isParent = false;
		childObject.parentID = parentId;
		parentObject.isParent = true;
		UGCLevel.ParentChildRelationship childGroup = null;
		UGCLevel.ParentChildRelationship parentGroup = null;
		int count = this.parentChildRelationships.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.parentChildRelationships[i].parentProp == parentId)
			{
				parentGroup = this.parentChildRelationships[i];
			}
			else if (this.parentChildRelationships[i].parentProp == childId)
			{
				childGroup = this.parentChildRelationships[i];
			}
		}
		if (!parentGroup.childProps.Contains(childObject.id))
		{
			parentGroup.childProps.Add(childObject.id);
		}
		this.parentChildRelationships.Remove(childGroup);
		for (int j = 0; j < childGroup.childProps.Count; j++)
		{
			LevelEditorObject propOrWeaponFromID = LevelEditor.GetPropOrWeaponFromID(this, childGroup.childProps[j]);
			if (propOrWeaponFromID != null)
			{
				if (!parentGroup.childProps.Contains(childGroup.childProps[j]))
				{
					parentGroup.childProps.Add(childGroup.childProps[j]);
				}
				propOrWeaponFromID.parentID = parentId;
			}
		}
		this.ProcessParentChildRelationships();
		return parentObject;
	}

	/// <summary>
	/// Releases every child in the object's group, setting isChild to false and parentID to 0, then
	/// removes the group. Children whose ID no longer resolves are skipped.
	/// </summary>
	public void RemoveAllChildrenFromParent(LevelEditorObject parent)
	{
		parent.isParent = false;
		ushort id = parent.id;
		int count = this.parentChildRelationships.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.parentChildRelationships[i].parentProp == id)
			{
				int childCount = this.parentChildRelationships[i].childProps.Count;
				for (int j = 0; j < childCount; j++)
				{
					LevelEditorObject propOrWeaponFromID = LevelEditor.GetPropOrWeaponFromID(this, this.parentChildRelationships[i].childProps[j]);
					if (propOrWeaponFromID != null)
					{
						propOrWeaponFromID.isChild = false;
						propOrWeaponFromID.parentID = 0;
					}
				}
				this.parentChildRelationships.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>
	/// Sets each group's order from how its parent prop sits among other groups' children. An
	/// orderHelperPoint of -1 means no enclosing group has been found, and an
	/// orderHelperIterationDone of -2 means the group is not finished. On each of 500 fixed passes,
	/// an unfinished group first looks for a group that lists its parent, taking order 1 when
	/// found. After that it finishes in the first pass where the enclosing group's finished value
	/// is below the pass number, which includes -2. While that value equals the current pass, the
	/// group gains one order instead. Groups with no enclosing group keep order 0.
	/// </summary>
	public void ProcessParentChildRelationships()
	{
		int count = this.parentChildRelationships.Count;
		for (int i = 0; i < count; i++)
		{
			this.parentChildRelationships[i].order = 0;
			this.parentChildRelationships[i].orderHelperPoint = -1;
			this.parentChildRelationships[i].orderHelperIterationDone = -2;
		}
		int j = 0;
		while (j < 500)
		{
			for (int k = 0; k < count; k++)
			{
				if (this.parentChildRelationships[k].orderHelperIterationDone < 0)
				{
					if (this.parentChildRelationships[k].orderHelperPoint < 0)
					{
						for (int l = 0; l < count; l++)
						{
							if (k != l && this.parentChildRelationships[l].childProps.Contains(this.parentChildRelationships[k].parentProp))
							{
								this.parentChildRelationships[k].orderHelperPoint = l;
								this.parentChildRelationships[k].order = 1;
								break;
							}
						}
						if (this.parentChildRelationships[k].order < 0)
						{
							this.parentChildRelationships[k].orderHelperIterationDone = j;
						}
					}
					else if (this.parentChildRelationships[this.parentChildRelationships[k].orderHelperPoint].orderHelperIterationDone < j)
					{
						this.parentChildRelationships[k].orderHelperIterationDone = j;
					}
					else
					{
						this.parentChildRelationships[k].order++;
					}
				}
			}
			j++;
		}
	}

	/// <summary>
	/// Removes groups whose parent ID is not among props or whose child list is null. Drops child
	/// IDs that are not among props, then removes groups left with no children. After each removal,
	/// the index steps back.
	/// </summary>
	public void CleanParentChildRelationships()
	{
		int propCount = this.props.Count;
		int relationshipCount = this.parentChildRelationships.Count;
		for (int i = 0; i < relationshipCount; i++)
		{
			bool parentPropExists = false;
			ushort parentProp = this.parentChildRelationships[i].parentProp;
			for (int j = 0; j < propCount; j++)
			{
				if (this.props[j].id == parentProp)
				{
					parentPropExists = true;
					break;
				}
			}
			if (!parentPropExists || this.parentChildRelationships[i].childProps == null)
			{
				Debug.Log("A Removing PCR " + this.parentChildRelationships[i].parentProp.ToString());
				this.parentChildRelationships.RemoveAt(i);
				i--;
				relationshipCount--;
			}
			else
			{
				int childCount = this.parentChildRelationships[i].childProps.Count;
				for (int k = 0; k < childCount; k++)
				{
					ushort childProp = this.parentChildRelationships[i].childProps[k];
					bool childPropExists = false;
					for (int l = 0; l < propCount; l++)
					{
						if (this.props[l].id == childProp)
						{
							childPropExists = true;
							break;
						}
					}
					if (!childPropExists)
					{
						this.parentChildRelationships[i].childProps.RemoveAt(k);
						k--;
						childCount--;
					}
				}
				if (this.parentChildRelationships[i].childProps.Count == 0)
				{
					Debug.Log("B Removing PCR " + this.parentChildRelationships[i].parentProp.ToString());
					this.parentChildRelationships.RemoveAt(i);
					i--;
					relationshipCount--;
				}
			}
		}
	}

	/// <summary>
	/// Logs each group's parent and children by game object name, or NULL where
	/// LevelEditor.GetPropFromID finds nothing.
	/// </summary>
	public static void LogAllParentChildRelationships(UGCLevel ugcLevel)
	{
		int count = ugcLevel.parentChildRelationships.Count;
		for (int i = 0; i < count; i++)
		{
			LevelEditorProp propFromID = LevelEditor.GetPropFromID(ugcLevel, ugcLevel.parentChildRelationships[i].parentProp);
			string log = string.Concat(new string[]
			{
				"\\\\\\\\\\\\\\\\\\\\\\\\\\\n",
				(propFromID != null) ? propFromID.gameObject.name : "NULL",
				" (",
				ugcLevel.parentChildRelationships[i].parentProp.ToString(),
				")\n"
			});
			for (int j = 0; j < ugcLevel.parentChildRelationships[i].childProps.Count; j++)
			{
				propFromID = LevelEditor.GetPropFromID(ugcLevel, ugcLevel.parentChildRelationships[i].childProps[j]);
				log = string.Concat(new string[]
				{
					log,
					"   -> ",
					(propFromID != null) ? propFromID.gameObject.name : "NULL",
					" (",
					ugcLevel.parentChildRelationships[i].childProps[j].ToString(),
					")\n"
				});
			}
			Debug.Log(log);
		}
	}

	/// <summary>
	/// isAWaypointFollower comes from the object's LevelEditorProxy. isAttachedToAWaypoint is true
	/// when any logic connection whose fromProp is a waypoint prop lists this object among its
	/// props. An object without a LevelEditorProxy gets false for both. Every prop that is a
	/// connection's fromProp must carry a LevelEditorProxy, because the component is read without a
	/// null check.
	/// </summary>
	public static void IsObjectAWaypointFollowerAndAttachedToAWaypoint(UGCLevel ugcLevel, LevelEditorObject leObject, out bool isAWaypointFollower, out bool isAttachedToAWaypoint)
	{
		isAWaypointFollower = false;
		isAttachedToAWaypoint = false;
		LevelEditorProxy proxy = leObject.gameObject.GetComponent<LevelEditorProxy>();
		if (proxy)
		{
			isAWaypointFollower = proxy.isWaypointFollower;
			ushort objectId = leObject.id;
			int connectionCount = ugcLevel.logicConnections.Count;
			int propCount = ugcLevel.props.Count;
			for (int i = 0; i < connectionCount; i++)
			{
				ushort fromProp = ugcLevel.logicConnections[i].fromProp;
				bool fromPropIsWaypoint = false;
				for (int j = 0; j < propCount; j++)
				{
					if (ugcLevel.props[j].id == fromProp)
					{
						fromPropIsWaypoint = ugcLevel.props[j].gameObject.GetComponent<LevelEditorProxy>().isWaypoint;
					}
				}
				if (fromPropIsWaypoint)
				{
					int connectedPropCount = ugcLevel.logicConnections[i].props.Count;
					for (int k = 0; k < connectedPropCount; k++)
					{
						if (ugcLevel.logicConnections[i].props[k] == objectId)
						{
							isAttachedToAWaypoint = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Reloads the snapshot on top of previousStates without popping it, which throws away edits
	/// made since the last DoRecordState. The level bytes are read first, then the extras are read
	/// with the level's version, which UndoState set to 8.
	/// </summary>
	public static bool RevertState(UGCLevel ugcLevel)
	{
		if (ugcLevel.previousStates.Count > 0)
		{
			UGCLevel.UndoState undoState = ugcLevel.previousStates.Peek();			
            ugcLevel.DeserializeFromByteArray(undoState.levelBytes);
			if (ugcLevel.version2Extra == null)
			{
				ugcLevel.version2Extra = new UGCLevelVersion2Extra();
			}
			if (ugcLevel.version4Extra == null)
			{
				ugcLevel.version4Extra = new UGCLevelVersion4Extra();
			}
			ugcLevel.version2Extra.DeserializeFromByteArray(ugcLevel.version, undoState.version2ExtraBytes);
			ugcLevel.version4Extra.DeserializeFromByteArray(ugcLevel, ugcLevel.version, undoState.version4ExtraBytes);
			ugcLevel.changed = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Needs at least two snapshots, because the top one is the current state. It pushes a new
	/// snapshot of the live level onto nextStates for redo, pops the top, and loads the snapshot
	/// below it, which stays on the stack as the new current state.
	/// </summary>
	public static bool BackOneState(UGCLevel ugcLevel)
	{
		if (ugcLevel.previousStates.Count > 1)
		{
			UGCLevel.UndoState currentState = new UGCLevel.UndoState(ugcLevel, ugcLevel.undoCounter);
			ugcLevel.nextStates.Push(currentState);
			UGCLevel.UndoState undoState = ugcLevel.previousStates.Pop();
			undoState = ugcLevel.previousStates.Peek();
			ugcLevel.undoStackSize -= (ulong)((long)undoState.Length);
            ugcLevel.DeserializeFromByteArray(undoState.levelBytes);
			if (ugcLevel.version2Extra == null)
			{
				ugcLevel.version2Extra = new UGCLevelVersion2Extra();
			}
			if (ugcLevel.version4Extra == null)
			{
				ugcLevel.version4Extra = new UGCLevelVersion4Extra();
			}
			ugcLevel.version2Extra.DeserializeFromByteArray(ugcLevel.version, undoState.version2ExtraBytes);
			ugcLevel.version4Extra.DeserializeFromByteArray(ugcLevel, ugcLevel.version, undoState.version4ExtraBytes);
			ugcLevel.changed = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Redo: pops the newest snapshot from nextStates, loads it and pushes it onto previousStates
	/// as the current state. Before that, the Length of a snapshot of the live level is added to
	/// undoStackSize.
	/// </summary>
	public static bool ForwardOneState(UGCLevel ugcLevel)
	{
		if (ugcLevel.nextStates.Count > 0)
		{
			UGCLevel.UndoState undoState = new UGCLevel.UndoState(ugcLevel, ugcLevel.undoCounter);
			ugcLevel.undoStackSize += (ulong)((long)undoState.Length);
			undoState = ugcLevel.nextStates.Pop();
			ugcLevel.DeserializeFromByteArray(undoState.levelBytes);
			if (ugcLevel.version2Extra == null)
			{
				ugcLevel.version2Extra = new UGCLevelVersion2Extra();
			}
			if (ugcLevel.version4Extra == null)
			{
				ugcLevel.version4Extra = new UGCLevelVersion4Extra();
			}
			ugcLevel.version2Extra.DeserializeFromByteArray(ugcLevel.version, undoState.version2ExtraBytes);
			ugcLevel.version4Extra.DeserializeFromByteArray(ugcLevel, ugcLevel.version, undoState.version4ExtraBytes);
			ugcLevel.previousStates.Push(undoState);
			ugcLevel.changed = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes every field not marked NonSerialized through BinaryFormatter, including the prop ID
	/// bitmask.
	/// </summary>
	public byte[] SerializeToByteArray()
	{
		byte[] serialized = null;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			new BinaryFormatter().Serialize(memoryStream, this);
			serialized = memoryStream.ToArray();
			memoryStream.Close();
		}
		return serialized;
	}

	/// <summary>
	/// Deserializes into a temporary UGCLevel and copies only the object lists, geometry, spawns,
	/// lighting, sky, game mode and music fields into this one. NonSerialized state such as the
	/// undo stacks, version and extras is left as it was. On failure the error is logged and the
	/// exception is rethrown.
	/// </summary>
	public void DeserializeFromByteArray(byte[] byteArray)
	{
		try
		{
			using (MemoryStream memoryStream = new MemoryStream(byteArray))
			{
				UGCLevel ugcLevel = (UGCLevel)new BinaryFormatter().Deserialize(memoryStream);
				memoryStream.Close();
				this.props = ugcLevel.props;
				this.weapons = ugcLevel.weapons;
				this.characters = ugcLevel.characters;
				this.roomStates = ugcLevel.roomStates;
				this.platformStates = ugcLevel.platformStates;
				this.zoneStates = ugcLevel.zoneStates;
				this.stairs = ugcLevel.stairs;
				this.playerSpawns = ugcLevel.playerSpawns;
				this.ambientR = ugcLevel.ambientR;
				this.ambientG = ugcLevel.ambientG;
				this.ambientB = ugcLevel.ambientB;
				this.fogR = ugcLevel.fogR;
				this.fogG = ugcLevel.fogG;
				this.fogB = ugcLevel.fogB;
				this.colorGrading = ugcLevel.colorGrading;
				this.sky = ugcLevel.sky;
				this.gameMode = ugcLevel.gameMode;
				this.preCombatMusic = ugcLevel.preCombatMusic;
				this.combatMusic = ugcLevel.combatMusic;
			}
			// Forces exactly four spawns and fills any empty slot with the same defaults the
			// constructor uses.
			if (this.playerSpawns.Length != 4)
			{
				Array.Resize<PlayerSpawn>(ref this.playerSpawns, 4);
			}
			for (int i = 0; i < 4; i++)
			{
				if (this.playerSpawns[i] == null)
				{
					this.playerSpawns[i] = new PlayerSpawn();
					if (i == 0)
					{
						this.playerSpawns[i].position = new Vector3(0f, 0f, 0f);
					}
					else if (i == 1)
					{
						this.playerSpawns[i].position = new Vector3(-1.5f, 0f, -0.5f);
					}
					else if (i == 2)
					{
						this.playerSpawns[i].position = new Vector3(1.5f, 0f, -0.5f);
					}
					else if (i == 3)
					{
						this.playerSpawns[i].position = new Vector3(0f, 0f, -1.5f);
					}
				}
			}
			// The bitmask is rebuilt from the loaded props and weapons instead of being taken from
			// the stream, and both lists mark bits in the same ID space. Example: weapon ID 300
			// sets bit 4 of byte 37.
			for (int j = 0; j < PropIDBitmaskArrayLength; j++)
			{
				this.availablePropIDsBitmask[j] = 0;
			}
			int propCount = this.props.Count;
			int weaponCount = this.weapons.Count;
			for (int k = 0; k < propCount; k++)
			{
				ushort usedPropId = this.props[k].id;
				int propBitIndex = usedPropId % 8;
				int propByteIndex = (usedPropId - propBitIndex) / 8;
				this.availablePropIDsBitmask[propByteIndex] |= (byte)(1 << propBitIndex);
			}
			for (int l = 0; l < weaponCount; l++)
			{
				ushort usedWeaponId = this.weapons[l].id;
				int weaponBitIndex = usedWeaponId % 8;
				int weaponByteIndex = (usedWeaponId - weaponBitIndex) / 8;
				this.availablePropIDsBitmask[weaponByteIndex] |= (byte)(1 << weaponBitIndex);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Failed to deserialize. " + ex.Message);
			throw;
		}
	}
}
