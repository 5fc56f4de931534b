using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A smooth curve through its points (Catmull-Rom), one curve between each two points; positions are in
	/// the spline's local space. Points default to the spline's children at Awake.
	/// </summary>
	public class BSpline : MonoBehaviour
	{
		public Transform[] Points;
		/// <summary>Number of steps (chunks) of each curve, by curve index; 0 when missing.</summary>
		public List<int> Chunks = new List<int>();

		public int CurveCount
		{
			get { return Mathf.Max(0, GetPoints().Length - 1); }
		}

		private void Awake()
		{
			GetPoints();
		}

		private Transform[] GetPoints()
		{
			if (Points == null || Points.Length == 0)
			{
				Points = new Transform[transform.childCount];
				for (var i = 0; i < Points.Length; i++)
				{
					Points[i] = transform.GetChild(i);
				}
			}

			return Points;
		}

		public int GetChunks(int curve)
		{
			return curve >= 0 && curve < Chunks.Count ? Chunks[curve] : 0;
		}

		/// <summary>Start and end time (0..1 over the whole spline) of a curve.</summary>
		public Pair<float, float> GetCurveTime(int curve)
		{
			var count = Mathf.Max(1, CurveCount);
			return new Pair<float, float>((float)curve / count, (float)(curve + 1) / count);
		}

		public Vector3 GetPoint(float t)
		{
			Vector3 p0, p1, p2, p3;
			float u;
			if (!GetSegment(t, out p0, out p1, out p2, out p3, out u))
			{
				return GetPoints().Length == 1 ? LocalPoint(0) : Vector3.zero;
			}

			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
		}

		public Vector3 GetDirection(float t)
		{
			Vector3 p0, p1, p2, p3;
			float u;
			if (!GetSegment(t, out p0, out p1, out p2, out p3, out u))
			{
				return Vector3.zero;
			}

			var d = 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * u + 3f * (3f * p1 - p0 - 3f * p2 + p3) * (u * u));
			return d.normalized;
		}

		private Vector3 LocalPoint(int i)
		{
			var points = GetPoints();
			i = Mathf.Clamp(i, 0, points.Length - 1);
			return transform.InverseTransformPoint(points[i].position);
		}

		private bool GetSegment(float t, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u)
		{
			var count = CurveCount;
			p0 = p1 = p2 = p3 = Vector3.zero;
			u = 0f;

			if (count == 0)
			{
				return false;
			}

			var s = Mathf.Clamp01(t) * count;
			var i = Mathf.Min(Mathf.FloorToInt(s), count - 1);
			u = s - i;
			p0 = LocalPoint(i - 1);
			p1 = LocalPoint(i);
			p2 = LocalPoint(i + 1);
			p3 = LocalPoint(i + 2);
			return true;
		}
	}
}
