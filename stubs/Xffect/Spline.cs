// Replacement for the Xffect spline (called members only): a Catmull-Rom curve through control points.
using System.Collections.Generic;
using UnityEngine;

namespace Xft
{
	/// <summary>
	/// The curve runs through every control point but the last, which only shapes the final
	/// segment, so n points give n - 2 segments. Each segment's Dist is the curve length from the
	/// start to the segment's end; the last one's Dist is the whole length.
	/// </summary>
	public class Spline
	{
		private const int SamplesPerSegment = 16;

		private readonly List<Vector3> controlPoints = new List<Vector3>();
		private readonly List<SplineSegment> segments = new List<SplineSegment>();

		public List<SplineSegment> Segments
		{
			get { return segments; }
		}

		/// <summary>The up vector only orients effects along the curve; the position is all this uses.</summary>
		public void AddControlPoint(Vector3 pos, Vector3 up)
		{
			controlPoints.Add(pos);
		}

		public void Clear()
		{
			controlPoints.Clear();
			segments.Clear();
		}

		/// <summary>Rebuilds the segments and their lengths from the control points.</summary>
		public void RefreshSpline()
		{
			segments.Clear();
			float dist = 0f;
			for (int i = 0; i + 2 < controlPoints.Count; i++)
			{
				SplineSegment segment = new SplineSegment();
				segment.StartIndex = i;
				Vector3 prev = PointOn(i, 0f);
				for (int s = 1; s <= SamplesPerSegment; s++)
				{
					Vector3 next = PointOn(i, (float)s / SamplesPerSegment);
					segment.Length += Vector3.Distance(prev, next);
					prev = next;
				}
				dist += segment.Length;
				segment.Dist = dist;
				segments.Add(segment);
			}
		}

		/// <summary>The point at fraction t (0 to 1, clamped) of the curve's length.</summary>
		public Vector3 InterpolateByLen(float t)
		{
			if (segments.Count == 0)
			{
				return controlPoints.Count > 0 ? controlPoints[0] : Vector3.zero;
			}
			float len = Mathf.Clamp01(t) * segments[segments.Count - 1].Dist;
			SplineSegment segment = segments[segments.Count - 1];
			for (int i = 0; i < segments.Count; i++)
			{
				if (segments[i].Dist >= len)
				{
					segment = segments[i];
					break;
				}
			}
			float start = segment.Dist - segment.Length;
			float local = segment.Length > 0f ? Mathf.Clamp01((len - start) / segment.Length) : 0f;
			return PointOn(segment.StartIndex, local);
		}

		// Catmull-Rom between control points index and index + 1; the first segment uses its own
		// start as the point before it.
		private Vector3 PointOn(int index, float t)
		{
			Vector3 p0 = controlPoints[index > 0 ? index - 1 : 0];
			Vector3 p1 = controlPoints[index];
			Vector3 p2 = controlPoints[index + 1];
			Vector3 p3 = controlPoints[index + 2];
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}
	}
}
