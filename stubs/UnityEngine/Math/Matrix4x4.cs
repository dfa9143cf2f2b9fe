// Stand-in for UnityEngine (engine): Matrix4x4 (column-major index like Unity: [row + col * 4]).
using System;

namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		float[] A() { return new float[] { m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33 }; }

		static Matrix4x4 M(float[] a)
		{
			Matrix4x4 r;
			r.m00 = a[0]; r.m10 = a[1]; r.m20 = a[2]; r.m30 = a[3]; r.m01 = a[4]; r.m11 = a[5]; r.m21 = a[6]; r.m31 = a[7];
			r.m02 = a[8]; r.m12 = a[9]; r.m22 = a[10]; r.m32 = a[11]; r.m03 = a[12]; r.m13 = a[13]; r.m23 = a[14]; r.m33 = a[15];
			return r;
		}

		public float this[int i] { get { return A()[i]; } set { float[] a = A(); a[i] = value; this = M(a); } }
		public float this[int row, int col] { get { return this[row + col * 4]; } set { this[row + col * 4] = value; } }

		public static Matrix4x4 identity { get { return M(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); } }

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 r = q * Vector3.right * s.x, u = q * Vector3.up * s.y, f = q * Vector3.forward * s.z;
			return M(new float[] { r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, pos.x, pos.y, pos.z, 1 });
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			float[] a = lhs.A(), b = rhs.A(), c = new float[16];
			for (int i = 0; i < 16; i++)
			{
				for (int k = 0; k < 4; k++)
				{
					c[i] += a[i % 4 + k * 4] * b[k + i / 4 * 4];
				}
			}
			return M(c);
		}

		public static Vector4 operator *(Matrix4x4 m, Vector4 v)
		{
			return new Vector4(m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w, m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
				m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w, m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
		}

		public Vector3 MultiplyVector(Vector3 v) { Vector4 r = this * new Vector4(v.x, v.y, v.z, 0f); return r; }
		public Vector3 MultiplyPoint3x4(Vector3 v) { Vector4 r = this * new Vector4(v.x, v.y, v.z, 1f); return r; }
		public Vector3 MultiplyPoint(Vector3 v) { Vector4 r = this * new Vector4(v.x, v.y, v.z, 1f); return (Vector3)r / r.w; }

		// Gauss-Jordan elimination; a singular matrix gives the zero matrix like Unity.
		public Matrix4x4 inverse
		{
			get
			{
				float[] a = A(), b = identity.A();
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int r = c + 1; r < 4; r++)
					{
						if (Math.Abs(a[r + c * 4]) > Math.Abs(a[p + c * 4])) p = r;
					}
					if (Math.Abs(a[p + c * 4]) < 1e-12f)
					{
						return new Matrix4x4();
					}
					for (int k = 0; k < 4; k++)
					{
						float t = a[c + k * 4]; a[c + k * 4] = a[p + k * 4]; a[p + k * 4] = t;
						t = b[c + k * 4]; b[c + k * 4] = b[p + k * 4]; b[p + k * 4] = t;
					}
					float d = a[c + c * 4];
					for (int k = 0; k < 4; k++)
					{
						a[c + k * 4] /= d; b[c + k * 4] /= d;
					}
					for (int r = 0; r < 4; r++)
					{
						float f = a[r + c * 4];
						if (r == c || f == 0f) continue;
						for (int k = 0; k < 4; k++)
						{
							a[r + k * 4] -= f * a[c + k * 4]; b[r + k * 4] -= f * b[c + k * 4];
						}
					}
				}
				return M(b);
			}
		}
	}
}
