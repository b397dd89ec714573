// Replacement for the Xffect spline (called members only): one segment of a Spline.
namespace Xft
{
	public class SplineSegment
	{
		/// <summary>Curve length from the spline's start to this segment's end.</summary>
		public float Dist;

		internal int StartIndex;
		internal float Length;
	}
}
