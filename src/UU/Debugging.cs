/*
 * Debug helpers for Unity scenes. They build readable names from transform hierarchies and draw a
 * frustum as lines, either from its corners or from its plane set. They also resize arrays and
 * format vectors and integers as text. The corner-based frustum drawer relies on
 * Geometry.Plane3Intersect and expects the six-plane order left, right, two vertical side planes,
 * near, far.
 */
using System;

using UnityEngine;

namespace UU {
	public class Debugging {
		// Provide a name of a component for debug logging.
		//  This is useful for disambiguating similar GameObjects that are being displayed by the custom scene views.
		static public string GetComponentFullName(Component component) {
			if (component == null)
				return "NullComponent";
			// An object Gun under a root named Player with a BoxCollider yields
			// "Player.Gun->UnityEngine.BoxCollider".
			return (GetHierarchy(component.transform) + "->" + component.GetType());
		}

		//  This is useful for disambiguating similar GameObjects that are being displayed by the custom scene views.
		static public string GetHierarchy(Transform transform) {
			if (transform == null)
				return "NullTransform";
			string s = transform.name;
			// Walks up to the root and prepends each parent name, so the result reads from root to
			// leaf.
			while (transform.parent != null) {
				transform = transform.parent;
				s = transform.name + "." + s;
			}
			return s;
		}
		
		/// <summary>
		/// Shrinking drops elements from the end, and growing pads with default(T). The caller's
		/// array must be non-null.
		/// </summary>
		public static void ResizeArray<T>(ref T[] array, int arraySize) {
			var newArray = new T[arraySize];
			Array.Copy(array, 0, newArray, 0, Mathf.Min(array.Length, arraySize));
			array = newArray;
		}
        
		private static readonly Color[] TestColours = new[] {Color.red, Color.blue, Color.green, Color.yellow};

		public static void DrawFrustumPlanes(Plane[] planes, Color colour) {
			var orderedVerts = new Vector3[4];
			var flippedVerts = new Vector3[4];
			// Planes 1 and 2 are swapped so the four side planes form a cycle in which neighbours
			// i and i+1 are adjacent sides and meet at a corner edge.
			var temp = planes[1];
			planes[1] = planes[2];
			planes[2] = temp;
			for (int i = 0; i < 4; i++) {
				// Each corner is where the near plane (4) or far plane (5) meets two adjacent side
				// planes.
				orderedVerts[i] = Geometry.Plane3Intersect(planes[4], planes[i], planes[(i + 1)%4]);
				flippedVerts[i] = Geometry.Plane3Intersect(planes[5], planes[i], planes[(i + 1)%4]);
			}
			
			// Swaps back so the caller's array is left in its original order, since the swap
			// mutated it in place.
			temp = planes[2];
			planes[2] = planes[1];
			planes[1] = temp;
			for (int i = 0; i < 4; i++) {
				// A duration of Time.deltaTime keeps the lines visible for about one frame, so
				// this is meant to be called every frame.
				Debug.DrawLine(orderedVerts[i], orderedVerts[(i + 1)%4], colour, Time.deltaTime);
				Debug.DrawLine(flippedVerts[i], flippedVerts[(i + 1)%4], colour, Time.deltaTime);
				// Each near-to-far edge takes its own colour from TestColours, which shows which
				// side pairs produced it.
				Debug.DrawLine(orderedVerts[i], flippedVerts[i], TestColours[i], Time.deltaTime);
			}
		}

		public static void DrawFrustumPlanes(Plane[] planes, Vector3 up, bool gizmos) {
			DrawFrustumPlanes(planes, up, gizmos, Color.white);
		}

		/// <summary>
		/// Builds the corners without plane intersection. It takes the point of the near and far
		/// planes closest to the origin, measures the signed distance from there to each side
		/// plane, and then steps along up and right.
		/// </summary>
		public static void DrawFrustumPlanes(Plane[] planes, Vector3 up, bool gizmos, Color colour) {
			if (planes.Length != 6) {
				Debug.LogWarning("DrawFrustumPlanes expects an array of 6 planes");
				return;
			}
			// For a Unity Plane, dot(n, x) + d = 0, so -normal * distance is the plane's point
			// nearest the origin.
			var near = -planes[4].normal * planes[4].distance;
			var far = -planes[5].normal * planes[5].distance;
			var right = Vector3.Cross(up, planes[4].normal);

			float nl = planes[0].GetDistanceToPoint(near);
			float nr = planes[1].GetDistanceToPoint(near);
			float nd = planes[2].GetDistanceToPoint(near);
			float nu = planes[3].GetDistanceToPoint(near);
			float fl = planes[0].GetDistanceToPoint(far);
			float fr = planes[1].GetDistanceToPoint(far);
			float fd = planes[2].GetDistanceToPoint(far);
			float fu = planes[3].GetDistanceToPoint(far);

			Vector3 nul = near + up*nu + right*-nl;
			Vector3 nur = near + up*nu + right*nr;
			Vector3 nbr = near + up*-nd + right*nr;
			Vector3 nbl = near + up*-nd + right*-nl;
			
			Vector3 ful = far + up*fu + right*-fl;
			Vector3 fur = far + up*fu + right*fr;
			Vector3 fbr = far + up*-fd + right*fr;
			Vector3 fbl = far + up*-fd + right*-fl;
			
			// The gizmo path draws with the current Gizmos.color and ignores colour.
			if (gizmos) {
				Gizmos.DrawLine(nul, nur);
				Gizmos.DrawLine(nur, nbr);
				Gizmos.DrawLine(nbr, nbl);
				Gizmos.DrawLine(nbl, nul);

				Gizmos.DrawLine(ful, fur);
				Gizmos.DrawLine(fur, fbr);
				Gizmos.DrawLine(fbr, fbl);
				Gizmos.DrawLine(fbl, ful);

				Gizmos.DrawLine(nul, ful);
				Gizmos.DrawLine(nur, fur);
				Gizmos.DrawLine(nbr, fbr);
				Gizmos.DrawLine(nbl, fbl);
				return;
			}

			Debug.DrawLine(nul, nur, colour);
			Debug.DrawLine(nur, nbr, colour);
			Debug.DrawLine(nbr, nbl, colour);
			Debug.DrawLine(nbl, nul, colour);

			Debug.DrawLine(ful, fur, colour);
			Debug.DrawLine(fur, fbr, colour);
			Debug.DrawLine(fbr, fbl, colour);
			Debug.DrawLine(fbl, ful, colour);

			Debug.DrawLine(nul, ful, colour);
			Debug.DrawLine(nur, fur, colour);
			Debug.DrawLine(nbr, fbr, colour);
			Debug.DrawLine(nbl, fbl, colour);
		}

		public static string Vector3String(Vector3 vec3) {
			// For example, (1, 2, 3) becomes "1, 2, 3", with no brackets.
			return vec3.x + ", " + vec3.y + ", " + vec3.z;
		}
		
		// BINARY STRING FUNCTIONS

		// PUBLIC
		public static string GetInt32BinaryString(UInt32 value) {
			// Zero-padded to 32 digits: 5 becomes 29 zeros followed by 101.
			return Convert.ToString(value, 2).PadLeft(32, '0');
		}
		public static string GetUInt32BinaryString(UInt32 value) {
			return Convert.ToString(value, 2).PadLeft(32, '0');
		}

		public static string GetInt64BinaryString(Int64 value) {
			// Negative values print their 64-bit two's complement, so -1 gives 64 ones.
			return Convert.ToString(value, 2).PadLeft(64, '0');
		}
		public static string GetUInt64BinaryString(UInt64 value) {
			// The cast keeps all 64 bits, so values above long.MaxValue show their full bit
			// pattern instead of a sign.
			return Convert.ToString((long)value, 2).PadLeft(64, '0');
		}
	}
}
