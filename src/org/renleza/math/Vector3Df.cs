/*
 * Holds three-float vectors. normalize and subEq change the vector in place and return it, while
 * cross builds a new one. extractEulerAngles turns three axis vectors into angles in radians.
 */
namespace org.renleza.math;

using System;

public class Vector3Df
{
	public static readonly Vector3Df X = new Vector3Df(1, 0, 0);
	public static readonly Vector3Df Y = new Vector3Df(0, 1, 0);
	public static readonly Vector3Df Z = new Vector3Df(0, 0, 1);
	public static readonly Vector3Df ONE = new Vector3Df(1, 1, 1);
	public static readonly Vector3Df ZERO = new Vector3Df();

	public float[] c;

	public Vector3Df() : this(0, 0, 0)
	{
	}

	public Vector3Df(float x, float y, float z) => c = new float[] {x, y, z};

	public virtual Vector3Df normalize()
	{
		float l = (float) Math.Sqrt(dot(this));
		// A zero-length vector is left unchanged instead of being divided by zero.
		if (l > 0)
		{
			c[0] /= l;
			c[1] /= l;
			c[2] /= l;
		}
		return this;
	}

	/// <summary>
	/// Right-handed: X.cross(Y) gives (0, 0, 1).
	/// </summary>
	public virtual Vector3Df cross(Vector3Df v) => new Vector3Df(c[1] * v.c[2] - c[2] * v.c[1], c[2] * v.c[0] - c[0] * v.c[2], c[0] * v.c[1] - c[1] * v.c[0]);

	public virtual float dot(Vector3Df v) => c[0] * v.c[0] + c[1] * v.c[1] + c[2] * v.c[2];

	public virtual Vector3Df subEq(Vector3Df v)
	{
		c[0] -= v.c[0];
		c[1] -= v.c[1];
		c[2] -= v.c[2];
		return this;
	}
}

public class MathUtilities
{
	/// <summary>
	/// For the unit axes X, Y and Z this gives atan2(0, 1), asin(0) and atan2(0, 1), which is (0,
	/// 0, 0). An xAxis z outside [-1, 1] makes the middle angle NaN.
	/// </summary>
	public static Vector3Df extractEulerAngles(Vector3Df xAxis, Vector3Df yAxis, Vector3Df zAxis) => new Vector3Df(MathF.Atan2(yAxis.c[2], zAxis.c[2]), MathF.Asin(-xAxis.c[2]), MathF.Atan2(xAxis.c[1], xAxis.c[0]));
}
