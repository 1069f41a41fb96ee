/*
 * Keeps an exit portal hidden until up to three linked enemies are dead. Once hasSetup is set,
 * LateUpdate has the host send the enemies' indices to the other players one time. Each frame it
 * draws a curved line to each living enemy's head. After an enemy dies, its line retracts over
 * five seconds. When none are left, it shows the exit, the portal renderer and the sound one time.
 * Missing enemy slots count as dead.
 */
using System;
using UnityEngine;

public class ISLPortal : MonoBehaviour
{
	public Transform point1;

	public Transform point2;

	public Transform point3;

	public LineRenderer line1;

	public LineRenderer line2;

	public LineRenderer line3;

	/// <summary>
	/// Last head position of each enemy, kept so a retracting line stays aimed where the enemy was.
	/// </summary>
	private Vector3 pos1;

	private Vector3 pos2;

	private Vector3 pos3;

	private float line1RemoveT = 1f;

	private float line2RemoveT = 1f;

	private float line3RemoveT = 1f;

	public Enemy enemy1;

	public Enemy enemy2;

	public Enemy enemy3;

	public BeneathLevelExit exitComponent;

	public Renderer portalRenderer;

	public GameObject portalSound;

	private bool exitShown;

	public bool hasSetup;

	public bool hasSentSpecialEnemyInfo;

	private const int NumPoints = 9;

	/// <summary>
	/// Shared scratch buffer for both SetupLine overloads, holding 9 points in line-local space.
	/// </summary>
	private Vector3[] positions = new Vector3[9];

	private void Awake()
	{
		portalRenderer.enabled = false;
	}

	private void LateUpdate()
	{
		if (!hasSetup)
		{
			return;
		}
		if (!hasSentSpecialEnemyInfo && NetworkManager.IsMultiplayerAndHost)
		{
			hasSentSpecialEnemyInfo = true;
			// Byte 0 holds the sync ID. Bytes 1–2, 3–4 and 5–6 hold the first two BitConverter
			// bytes of each enemy's index and stay zero for an empty slot. Byte 7 holds the tagged
			// message type.
			byte[] packet = new byte[8];
			packet[0] = Beneath.BeneathSyncID_IslandPortalEnemies;
			if (enemy1)
			{
				byte[] indexBytes = BitConverter.GetBytes(enemy1.enemyIndex);
				packet[1] = indexBytes[0];
				packet[2] = indexBytes[1];
			}
			if (enemy2)
			{
				byte[] indexBytes = BitConverter.GetBytes(enemy2.enemyIndex);
				packet[3] = indexBytes[0];
				packet[4] = indexBytes[1];
			}
			if (enemy3)
			{
				byte[] indexBytes = BitConverter.GetBytes(enemy3.enemyIndex);
				packet[5] = indexBytes[0];
				packet[6] = indexBytes[1];
			}
			packet[7] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
			NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, packet, PTTRNet.MessageTypeBeneathSync);
		}
		int numLivingEnemies = 0;
		if (enemy1 && !enemy1.IsDeadOrWillDie())
		{
			pos1 = enemy1.headTransform.position;
			numLivingEnemies += SetupLine(line1, pos1);
		}
		else if (line1RemoveT > 0f)
		{
			// Drops at 0.2 per second, so the retraction from 1 to 0 lasts five seconds. After
			// that the line is disabled.
			line1RemoveT = Mathf.Clamp01(line1RemoveT - Time.deltaTime * 0.2f);
			SetupLine(line1, pos1, line1RemoveT);
		}
		else
		{
			line1.enabled = false;
		}
		if (enemy2 && !enemy2.IsDeadOrWillDie())
		{
			pos2 = enemy2.headTransform.position;
			numLivingEnemies += SetupLine(line2, pos2);
		}
		else if (line2RemoveT > 0f)
		{
			line2RemoveT = Mathf.Clamp01(line2RemoveT - Time.deltaTime * 0.2f);
			SetupLine(line2, pos2, line2RemoveT);
		}
		else
		{
			line2.enabled = false;
		}
		if (enemy3 && !enemy3.IsDeadOrWillDie())
		{
			pos3 = enemy3.headTransform.position;
			numLivingEnemies += SetupLine(line3, pos3);
		}
		else if (line3RemoveT > 0f)
		{
			line3RemoveT = Mathf.Clamp01(line3RemoveT - Time.deltaTime * 0.2f);
			SetupLine(line3, pos3, line3RemoveT);
		}
		else
		{
			line3.enabled = false;
		}
		// numLivingEnemies is built only from SetupLine's return of 1 per living enemy, and
		// exitShown keeps this block to a single run.
		if (numLivingEnemies == 0 && !exitShown)
		{
			exitComponent.Show();
			exitShown = true;
			portalRenderer.enabled = true;
			portalSound.SetActive(value: true);
		}
	}

	private int SetupLine(LineRenderer line, Vector3 to)
	{
		positions[0] = default(Vector3);
		// Works in the line's local space: the start is the origin, and the target is split into
		// flat distance and height.
		Vector3 localTarget = line.transform.InverseTransformPoint(to);
		float y = localTarget.y;
		localTarget.y = 0f;
		Vector3 flatDirection = localTarget;
		float flatDistance = flatDirection.magnitude;
		flatDirection /= flatDistance;
		// The final 8 flat units, or the whole distance if shorter, form the curve. For example, a
		// target 20 units away puts positions[1] 12 units out.
		float curveLength = Mathf.Min(flatDistance, 8f);
		float curveStep = curveLength / 7f;
		positions[1] = flatDirection * (flatDistance - curveLength);
		for (int i = 2; i < 9; i++)
		{
			positions[i] = flatDirection * (flatDistance - (curveLength - curveStep * i));
			// Height grows through PrideTor.Acceleration on (i-1)/7, so the last point reaches the
			// target's full height.
			positions[i].y = y * PrideTor.Acceleration(0f, 1f, (i - 1) / 7f);
		}
		line.SetPositions(positions);
		return 1;
	}

	private void SetupLine(LineRenderer line, Vector3 to, float drawDistance)
	{
		positions[0] = default(Vector3);
		Vector3 localTarget = line.transform.InverseTransformPoint(to);
		float y = localTarget.y;
		localTarget.y = 0f;
		Vector3 flatDirection = localTarget;
		float flatDistance = flatDirection.magnitude;
		flatDirection /= flatDistance;
		float curveLength = Mathf.Min(flatDistance, 8f);
		// Share of the flat run that is straight. With a distance of 20, this is 1 - 8/20 = 0.6.
		float straightFraction = 1f - curveLength / flatDistance;
		float flatDrawFraction = drawDistance / straightFraction;
		float curveStep = curveLength / 7f;
		positions[1] = flatDirection * (flatDistance - curveLength) * flatDrawFraction;
		// Below the straight share, every point after the first collapses onto positions[1]. That
		// point slides toward the origin in proportion: drawDistance 0.3 gives 12 × 0.3/0.6 = 6
		// units.
		if (drawDistance < straightFraction)
		{
			for (int i = 2; i < 9; i++)
			{
				positions[i] = positions[1];
			}
		}
		else
		{
			// Above the straight share, drawDistance is remapped so that 1 gives 0 and the
			// straight share gives 1, and this reshapes the curved tail.
			drawDistance = 1f - (drawDistance - straightFraction) / (1f - straightFraction);
			for (int j = 2; j < 9; j++)
			{
				positions[j] = flatDirection * (flatDistance - (curveLength - curveStep * j) * drawDistance);
				positions[j].y = y * PrideTor.Acceleration(0f, 1f, (j - 1) / 7f * (1f - drawDistance));
			}
		}
		line.SetPositions(positions);
	}
}
