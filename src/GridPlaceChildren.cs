/*
 * Lays transforms out on a three-axis grid from origin: positions fill the first axis up to
 * maxFirstAxis, then step the second axis, and after maxSecondAxis rows step the third. Sort
 * places specificOrderChildren first in array order, then, unless onlySortSpecificOrderChildren is
 * set, the remaining children, continuing the same counters. It runs from the context menu, or on
 * Awake or Start when those flags are set.
 */
using UnityEngine;

public class GridPlaceChildren : MonoBehaviour {
	
	public int	maxFirstAxis	= 10;
	public int	maxSecondAxis	= 10;

	public Vector3	origin;

	public bool	setAsLocalPosition = true;
	public Vector3	firstAxisOffset		= new Vector3(10.0f,  0.0f,  0.0f);
	public Vector3	secondAxisOffset	= new Vector3( 0.0f, 10.0f,  0.0f);
	public Vector3	thirdAxisOffset		= new Vector3( 0.0f,  0.0f, 10.0f);

	public bool	sortOnAwake			= false;
	public bool	sortOnStart			= false;

	public bool			onlySortSpecificOrderChildren = false;
	public bool			onlyImmediateChildren	= true;
	public Transform[]	specificOrderChildren;		// These will be in order starting from the direction of order.
	public Transform[]	ignoreChildren;				// Not in order.


	void Awake()
	{
		if (sortOnAwake == true)
		{
			Sort();
		}
	}

	void Start()
	{
		if (sortOnStart == true)
		{
			Sort();
		}
	}

	[ContextMenu ("Sort")]
	public void Sort()
	{
		// GetComponentsInChildren includes this transform, skips inactive objects and returns a
		// depth-first order, which sets the placement order of the general children.
		Transform[]	children = GetComponentsInChildren<Transform>();
		int	first = 0;
		int	second = 0;
		int	third = 0;

		int	count = children.Length;
		// Both arrays must be assigned, since their lengths are read unconditionally.
		int	ignoreCount = ignoreChildren.Length;
		bool	hasIgnoreChildren = ignoreCount > 0;
		int		specificOrdercount = specificOrderChildren.Length;
		bool	hasSpecificOrderChildren = specificOrderChildren.Length > 0;

		for (int i = 0; i < specificOrdercount; i++)
		{
			Transform	trans = specificOrderChildren[i];
			Vector3	pos = origin + (firstAxisOffset * first) + (secondAxisOffset * second) + (thirdAxisOffset * third);

			if (setAsLocalPosition == true)
				trans.localPosition = pos;
			else
				trans.position = pos;

			// Example with both maxima at 10: the 11th item lands at origin + secondAxisOffset,
			// the 101st at origin + thirdAxisOffset.
			first++;
			if (first >= maxFirstAxis)
			{
				first = 0;
				second++;

				if (second >= maxSecondAxis)
				{
					second = 0;
					third++;
				}
			}
		}

		if (onlySortSpecificOrderChildren == false)
		{
			for (int i = 0; i < count; i++)
			{
				Transform	trans = children[i];

				// The transform we are sorting is not necessarily a direct child so if we only want to sort
				// the direct children, then skip if this isn't one.
				if (trans == transform)
					continue;

				if (onlyImmediateChildren == true)
				{
					if (trans.parent != transform)
						continue;
				}

				bool	skip = false;

				if (hasIgnoreChildren == true)
				{
					for (int j = 0; j < ignoreCount; j++)
					{
						if (ignoreChildren[j] == trans)
						{
							skip = true;
							break;
						}
					}
				}

				// Skipping the specific-order children keeps them from being placed a second time.
				if (hasSpecificOrderChildren == true)
				{
					for (int j = 0; j < specificOrdercount; j++)
					{
						if (specificOrderChildren[j] == trans)
						{
							skip = true;
							break;
						}
					}
				}

				if (skip == true)
					continue;

				Vector3	pos = origin + (firstAxisOffset * first) + (secondAxisOffset * second) + (thirdAxisOffset * third);

				if (setAsLocalPosition == true)
					trans.localPosition = pos;
				else
					trans.position = pos;

				first++;
				if (first >= maxFirstAxis)
				{
					first = 0;
					second++;

					if (second >= maxSecondAxis)
					{
						second = 0;
						third++;
					}
				}
			}
		}
	}
}
