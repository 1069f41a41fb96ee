/*
 * Places a row of chain links between two end transforms each frame, after Update has moved the
 * ends. In normal mode the links are evenly spaced and their facing blends from the top end's
 * forward to the bottom end's. In nunchucks mode each link instead aims at its neighbour toward
 * the bottom, with alternating twists.
 */
using UnityEngine;

public class PunchingBagChain : MonoBehaviour
{
	public Transform topConnection;
	public Transform bottomConnection;
	public Transform[] links;
	private int numLinks;
	private float numLinksRecip = 1;
	public bool nunchucks;
	void OnEnable()
	{
		numLinks = links.Length;
		// Link i sits at fraction i/numLinks from top to bottom; with 4 links that is 0, 0.25, 0.5
		// and 0.75, so no link lands on the bottom end.
		numLinksRecip = 1f / numLinks;
	}

	void LateUpdate()
	{
		if (topConnection && bottomConnection)
		{
			Vector3 topPos = topConnection.position;
			Vector3 delta = bottomConnection.position - topPos;
			if (!nunchucks)
			{
				Vector3 topForward = topConnection.forward;
				Vector3 bottomForward = bottomConnection.forward;
				for (int i = 0; i < numLinks; ++i)
				{
					if (links[i])
					{
						links[i].position = topPos + delta * (numLinksRecip * i);
						links[i].rotation = Quaternion.LookRotation(Vector3.Lerp(topForward, bottomForward, numLinksRecip * i));
					}
				}
			}
			else
			{
				Vector3 topForward = -topConnection.forward;
				Vector3 bottomForward = bottomConnection.up;
				if (links[numLinks - 1] != null)
				{
					links[numLinks - 1].position = topPos + delta * (numLinksRecip * (numLinks - 1f));
					links[numLinks - 1].LookAt(topConnection.position);
					links[numLinks - 1].Rotate(270f, 0, 0, Space.Self);
					bool rotate = true;
					// Walks upward from the last link so each link can aim at the one below it,
					// which has already been placed this frame; rotate alternates, giving every
					// second link an extra 90 degree turn about its Y axis.
					for (int i = numLinks - 2; i >= 0; --i)
					{
						if (links[i])
						{
							links[i].position = topPos + delta * (numLinksRecip * i);
							links[i].LookAt(links[i + 1].position);
							links[i].Rotate(90f, 0, 0, Space.Self);
							if(rotate)
								links[i].Rotate(0, 90f, 0, Space.Self);
						}
						rotate = !rotate;
					}
				}

			}
		}
	}
}
