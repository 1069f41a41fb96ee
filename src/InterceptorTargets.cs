/*
 * Computes angles on a circle of radius `radius` around `protect`, giving interceptor enemies
 * places to stand between it and the players. On the host, each frame GeneratePoints turns each
 * living player who is at least `radius` away into three angles: the player's bearing and one on
 * each side, arcRad away. It then merges any angles closer than arcRad, and Update places each
 * registered occupier at the angle with its own index. AddInterceptor and RemoveInterceptor keep
 * the occupiers packed from index 0, with protectorIndex matching each slot.
 */
using UnityEngine;

public class InterceptorTargets : MonoBehaviour
{
	private const float TAU = 6.28318548f;

	public Transform[] attackers = new Transform[4];

	public Transform protect;

	public float radius = 4f;

	/// <summary>
	/// Angular spacing in radians, used both to set the flank offsets and as the threshold for
	/// merging angles.
	/// </summary>
	private float arcRad = 0.43633232f;

	public float[] circlePositions = new float[16];

	private int numCirclePositions;

	public const int MaxOccupiers = 16;

	public EnemyInterceptor[] occupiers = new EnemyInterceptor[16];

	public int numOccupiers;

	public Vector3[] occupierPositions = new Vector3[16];

	private Collider[] sphereCheckResults = new Collider[24];

	private void Awake()
	{
		for (int i = 0; i < 16; i++)
		{
			this.occupierPositions[i] = default(Vector3);
		}
	}

	private void Update()
	{
		if (!NetworkManager.IsSinglePlayerOrHost)
		{
			return;
		}
		this.GeneratePoints();
		for (int i = 0; i < this.numOccupiers; i++)
		{
			this.occupierPositions[i].y = this.protect.localPosition.y;
			this.occupierPositions[i].x = this.protect.localPosition.x + Mathf.Cos(this.circlePositions[i]) * this.radius;
			this.occupierPositions[i].z = this.protect.localPosition.z + Mathf.Sin(this.circlePositions[i]) * this.radius;
		}
	}

	public int AddInterceptor(EnemyInterceptor interceptor)
	{
		this.occupiers[this.numOccupiers] = interceptor;
		interceptor.protectInfo = this;
		interceptor.protectorIndex = this.numOccupiers;
		// Returns the slot index, then increments the count. A seventeenth call goes past the
		// 16-entry array.
		return this.numOccupiers++;
	}

	public void RemoveInterceptor(int index)
	{
		if (this.occupiers[index])
		{
			this.occupiers[index].protectInfo = null;
		}
		// Shifts later occupiers down one slot, stopping at the first empty slot, and updates each
		// moved occupier's protectorIndex to its new slot.
		for (int i = index; i < 15; i++)
		{
			if (!this.occupiers[i + 1])
			{
				break;
			}
			this.occupiers[i] = this.occupiers[i + 1];
			this.occupiers[i].protectorIndex = i;
		}
		this.numOccupiers--;
	}

	private void GeneratePoints()
	{
		Vector3 position = this.protect.position;
		this.numCirclePositions = 0;
		float angle = 0f;
		if (NetworkManager.IsSinglePlayer)
		{
			this.attackers[0] = CharacterManager.player.GetTransform();
		}
		else
		{
			int numPlayers = NetworkManager.Instance.numPlayers;
			int livingCount = 0;
			for (int i = 0; i < numPlayers; i++)
			{
				NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
				if (!netPlayer.IsDead())
				{
					if (netPlayer.self)
					{
						this.attackers[livingCount] = CharacterManager.player.GetTransform();
					}
					else
					{
						this.attackers[livingCount] = netPlayer.netPlayerModel.GetTransform();
					}
					livingCount++;
				}
			}
			// Clears the slots left by dead players, so their earlier transforms are not counted
			// as attackers.
			for (int j = livingCount; j < numPlayers; j++)
			{
				this.attackers[j] = null;
			}
		}
		for (int k = 0; k < this.attackers.Length; k++)
		{
			if (this.attackers[k])
			{
				Vector3 toAttacker = this.attackers[k].position - position;
				toAttacker.y = 0f;
				float magnitude = toAttacker.magnitude;
				if (magnitude >= this.radius)
				{
					toAttacker /= magnitude;
					// Atan2 returns an angle in the range -π to π, and the next call moves it into
					// 0 to 2π. For a player straight along -z this gives -π/2, which becomes about
					// 4.712, with flanks at about 5.148 and 4.276.
					angle = Mathf.Atan2(toAttacker.z, toAttacker.x);
					this.MakePositionPositive(ref angle);
					this.circlePositions[this.numCirclePositions] = angle;
					this.numCirclePositions++;
					angle += this.arcRad;
					if (angle > TAU)
					{
						angle -= TAU;
					}
					this.circlePositions[this.numCirclePositions] = angle;
					this.numCirclePositions++;
					angle -= this.arcRad * 2f;
					if (angle < 0f)
					{
						angle += TAU;
					}
					this.circlePositions[this.numCirclePositions] = angle;
					this.numCirclePositions++;
				}
			}
		}
		bool merged;
		do
		{
			merged = false;
			for (int l = 0; l < this.numCirclePositions; l++)
			{
				for (int m = l + 1; m < this.numCirclePositions; m++)
				{
					// Replaces each pair that is too close with its midpoint, measured the short
					// way around the circle, and then restarts the scan because the later entries
					// have shifted. For example, 6.2 and 0.1: the gap is below -π, so 6.2 becomes
					// -0.083, the midpoint is about 0.008, and 0.1 is removed.
					if (this.RadianDistance(this.circlePositions[l], this.circlePositions[m]) < this.arcRad - 0.001f)
					{
						angle = this.circlePositions[l];
						float angleGap = this.circlePositions[m] - angle;
						if (angleGap > Mathf.PI)
						{
							angle += TAU;
						}
						else if (angleGap < -Mathf.PI)
						{
							angle -= TAU;
						}
						angle += (this.circlePositions[m] - angle) * 0.5f;
						if (angle > TAU)
						{
							angle -= TAU;
						}
						else if (angle < 0f)
						{
							angle += TAU;
						}
						this.circlePositions[l] = angle;
						this.numCirclePositions--;
						for (int n = m; n < this.numCirclePositions; n++)
						{
							this.circlePositions[n] = this.circlePositions[n + 1];
						}
						merged = true;
						break;
					}
				}
				if (merged)
				{
					break;
				}
			}
		}
		while (merged);
	}

	private float RadianDistance(float cP1, float cP2)
	{
		// Shifts both angles by π and wraps them, so angles on opposite sides of 0 are still
		// compared as close. For example, 6.2 and 0.1 are 6.1 apart directly but about 0.183 apart
		// after the shift.
		float directGap = Mathf.Abs(cP1 - cP2);
		float wrappedGap = Mathf.Abs(this.GetPositivePosition(cP1 - Mathf.PI) - this.GetPositivePosition(cP2 - Mathf.PI));
		return Mathf.Min(directGap, wrappedGap);
	}

	private bool FoundValidPoint(ref float cP)
	{
		// Tries each stored angle plus arcRad, then minus arcRad, and returns the first one that
		// keeps clear of every stored angle. With no stored angles it returns true with 0.
		if (this.numCirclePositions > 0)
		{
			for (int i = 0; i < this.numCirclePositions; i++)
			{
				float candidate = this.circlePositions[i] + this.arcRad;
				if (this.IsCirclePositionValid(candidate))
				{
					cP = candidate;
					return true;
				}
				candidate -= this.arcRad * 2f;
				this.MakePositionPositive(ref candidate);
				if (this.IsCirclePositionValid(candidate))
				{
					cP = candidate;
					return true;
				}
			}
			return false;
		}
		cP = 0f;
		return true;
	}

	private bool IsCirclePositionValid(float cP)
	{
		for (int i = 0; i < this.numCirclePositions; i++)
		{
			// Uses the plain difference between angles, without wrapping around 0.
			if (Mathf.Abs(cP - this.circlePositions[i]) < this.arcRad)
			{
				return false;
			}
		}
		return true;
	}

	private bool AddCirclePositionIfValid(float cP)
	{
		for (int i = 0; i < this.numCirclePositions; i++)
		{
			if (Mathf.Abs(cP - this.circlePositions[i]) < this.arcRad)
			{
				return false;
			}
		}
		this.circlePositions[this.numCirclePositions] = cP;
		this.numCirclePositions++;
		return true;
	}

	private void MakePositionPositive(ref float cP)
	{
		while (cP < 0f)
		{
			cP += TAU;
		}
	}

	private float GetPositivePosition(float cP)
	{
		while (cP < 0f)
		{
			cP += TAU;
		}
		return cP;
	}

	public Vector3 Get3DPositionFromCircle(float cP)
	{
		// Only y comes from protect. X and z are the offset on the circle alone.
		return new Vector3(0f, this.protect.position.y, 0f)
		{
			x = Mathf.Cos(cP) * this.radius,
			z = Mathf.Sin(cP) * this.radius
		};
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(this.protect.position, this.radius);
		Gizmos.color = Color.cyan;
		Vector3 pointPosition = new Vector3(0f, this.protect.position.y, 0f);
		for (int i = 0; i < this.numCirclePositions; i++)
		{
			pointPosition.x = Mathf.Cos(this.circlePositions[i]) * this.radius;
			pointPosition.z = Mathf.Sin(this.circlePositions[i]) * this.radius;
			Gizmos.DrawSphere(pointPosition, 0.5f);
		}
	}
}
