using System;
using System.Globalization;
using UnityEngine;

public static class MathUtils
{
	// Linear map of value from [fromMin, fromMax] to [toMin, toMax], not clamped.
	public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		if (fromMax == fromMin) return toMin;
		return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
	}

	// Like Map, but value is first clamped to [inMin, inMax].
	public static float TransposeRange(float value, float inMin, float inMax, float outMin, float outMax)
	{
		if (inMax == inMin) return (value < inMin) ? outMin : outMax;
		float t = Mathf.Clamp01((value - inMin) / (inMax - inMin));
		return outMin + t * (outMax - outMin);
	}

	public static bool CloseEnough(float a, float b, float tolerance)
	{
		return Mathf.Abs(a - b) <= tolerance;
	}

	// Degrees brought into [0, 360).
	public static int NormalizeRotation(int degrees)
	{
		degrees %= 360;
		if (degrees < 0) degrees += 360;
		return degrees;
	}

	/// <summary>
	/// Polar form in the horizontal plane: x is the angle from the world x axis towards z, in
	/// radians within [0, 2π); y is the horizontal distance. The height is dropped.
	/// </summary>
	public static Vector2 ConvertToPolar(Vector3 v)
	{
		float angle = Mathf.Atan2(v.z, v.x);
		if (angle < 0f) angle += Mathf.PI * 2f;
		return new Vector2(angle, Mathf.Sqrt(v.x * v.x + v.z * v.z));
	}

	public static Vector3 ConvertFromPolar(Vector2 polar)
	{
		return new Vector3(Mathf.Cos(polar.x) * polar.y, 0f, Mathf.Sin(polar.x) * polar.y);
	}

	// Distance of point in front of the plane (the side normal points to), negative behind it.
	public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
	{
		return Vector3.Dot(planeNormal.normalized, point - planePoint);
	}

	public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
	{
		Vector3 normal = planeNormal.normalized;
		return point - normal * Vector3.Dot(normal, point - planePoint);
	}

	/// <summary>
	/// depth: how far along the direction the point lies from origin; perpendicular: its distance
	/// from the line.
	/// </summary>
	public static void DistanceAlongVector(Vector3 origin, Vector3 direction, Vector3 point, out float depth, out float perpendicular)
	{
		Vector3 dir = direction.normalized;
		Vector3 offset = point - origin;
		depth = Vector3.Dot(offset, dir);
		perpendicular = (offset - dir * depth).magnitude;
	}

	/// <summary>
	/// Launch velocity that reaches target from start in the given time under gravity (a signed
	/// vertical acceleration, e.g. -9.8).
	/// </summary>
	public static Vector3 CalculateBestVelocityToTarget(Vector3 start, Vector3 target, float time, float gravity)
	{
		if (time <= 0f) return target - start;
		Vector3 velocity = (target - start) / time;
		velocity.y -= 0.5f * gravity * time;
		return velocity;
	}

	/// <summary>
	/// Closest points between segments a0-a1 and b0-b1. False, with the points left at the segment
	/// starts, when the segments are parallel.
	/// </summary>
	public static bool ClosestPointsOnTwoLineSegment(out Vector3 closestA, out Vector3 closestB, Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
	{
		closestA = a0;
		closestB = b0;

		Vector3 d1 = a1 - a0;
		Vector3 d2 = b1 - b0;
		Vector3 r = a0 - b0;
		float a = Vector3.Dot(d1, d1);
		float e = Vector3.Dot(d2, d2);
		float b = Vector3.Dot(d1, d2);
		float c = Vector3.Dot(d1, r);
		float f = Vector3.Dot(d2, r);
		float denom = a * e - b * b;
		if (Mathf.Abs(denom) < 1e-6f * Mathf.Max(1f, a * e)) return false;

		float s = Mathf.Clamp01((b * f - c * e) / denom);
		float t = (b * s + f) / e;
		if (t < 0f) {
			t = 0f;
			s = Mathf.Clamp01(-c / a);
		}
		else if (t > 1f) {
			t = 1f;
			s = Mathf.Clamp01((b - c) / a);
		}
		closestA = a0 + d1 * s;
		closestB = b0 + d2 * t;
		return true;
	}

	/// <summary>
	/// Ellipsoid A (radii aRadii) moving from a0 to a1 against ellipsoid B (bRadii) moving from b0
	/// to b1: true when at their closest approach they overlap. point and otherPoint are then the
	/// centres of A and B at that moment, surfaceNormal points from B towards A, and contactPoint
	/// is on B's surface facing A.
	/// </summary>
	public static bool CheckOverlapsForMovingBounds(Vector3 aRadii, Vector3 a0, Vector3 a1, Vector3 bRadii, Vector3 b0, Vector3 b1, out Vector3 point, out Vector3 surfaceNormal, out Vector3 otherPoint, out Vector3 contactPoint)
	{
		if (!ClosestPointsOnTwoLineSegment(out point, out otherPoint, a0, a1, b0, b1)) {
			// Parallel paths: compare from the end of A's move.
			point = a1;
			otherPoint = ClosestPointOnSegment(a1, b0, b1);
		}

		Vector3 delta = point - otherPoint;
		Vector3 scaled = new Vector3(delta.x / (aRadii.x + bRadii.x), delta.y / (aRadii.y + bRadii.y), delta.z / (aRadii.z + bRadii.z));
		Vector3 unit = (scaled.sqrMagnitude > 0f) ? scaled.normalized : Vector3.up;

		surfaceNormal = (delta.sqrMagnitude > 0f) ? delta.normalized : Vector3.up;
		contactPoint = otherPoint + new Vector3(unit.x * bRadii.x, unit.y * bRadii.y, unit.z * bRadii.z);
		return scaled.sqrMagnitude <= 1f;
	}

	private static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 s0, Vector3 s1)
	{
		Vector3 d = s1 - s0;
		float lengthSq = Vector3.Dot(d, d);
		if (lengthSq <= 0f) return s0;
		return s0 + d * Mathf.Clamp01(Vector3.Dot(p - s0, d) / lengthSq);
	}

	/// <summary>
	/// Turns t from its current rotation towards target by at most maxDegrees. reached tells
	/// whether it got there; the return value is the part of maxDegrees left over after reaching
	/// it (0 when it did not).
	/// </summary>
	public static float RotateWithOverflow(Transform t, Quaternion current, Quaternion target, float maxDegrees, out bool reached)
	{
		float angle = Quaternion.Angle(current, target);
		if (angle <= maxDegrees) {
			t.rotation = target;
			reached = true;
			return maxDegrees - angle;
		}
		t.rotation = Quaternion.RotateTowards(current, target, maxDegrees);
		reached = false;
		return 0f;
	}

	public static int LevenshteinDistance(string a, string b)
	{
		if (string.IsNullOrEmpty(a)) return string.IsNullOrEmpty(b) ? 0 : b.Length;
		if (string.IsNullOrEmpty(b)) return a.Length;

		int[] previous = new int[b.Length + 1];
		int[] current = new int[b.Length + 1];
		for (int j = 0; j <= b.Length; j++) previous[j] = j;
		for (int i = 1; i <= a.Length; i++) {
			current[0] = i;
			for (int j = 1; j <= b.Length; j++) {
				int cost = (a[i - 1] == b[j - 1]) ? 0 : 1;
				current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
			}
			int[] swap = previous;
			previous = current;
			current = swap;
		}
		return previous[b.Length];
	}

	// The Safe... parsers give the default (and false) for text that does not parse.
	public static bool SafeParseInt(string text, out int value, int defaultValue)
	{
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return true;
		value = defaultValue;
		return false;
	}

	public static bool SafeParseFloat(string text, out float value, float defaultValue)
	{
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return true;
		value = defaultValue;
		return false;
	}

	public static bool SafeParseBool(string text, out bool value, bool defaultValue)
	{
		if (bool.TryParse(text, out value)) return true;
		int number;
		if (int.TryParse(text, out number)) {
			value = number != 0;
			return true;
		}
		value = defaultValue;
		return false;
	}
}
