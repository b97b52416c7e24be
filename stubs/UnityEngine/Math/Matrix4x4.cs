// Stand-in for UnityEngine.Matrix4x4 (column-major 4x4 matrix; mRC = row R, column C).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		// Index in column-major order: 0..3 the first column.
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		/// <summary>
		/// Unity's Matrix4x4 also has a static identity plus MultiplyPoint and MultiplyVector,
		/// which this stub lacks; new Matrix4x4() here is all zeros, the same as zero.
		/// </summary>
		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public Vector4 GetColumn(int i)
		{
			return new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);
		}

		public float determinant
		{
			get
			{
				float det = 0f;
				for (int col = 0; col < 4; col++)
				{
					det += this[0, col] * Cofactor(0, col);
				}
				return det;
			}
		}

		// Signed minor of element (row, col).
		private float Cofactor(int row, int col)
		{
			float[] m = new float[9];
			int k = 0;
			for (int r = 0; r < 4; r++)
			{
				if (r == row)
				{
					continue;
				}
				for (int c = 0; c < 4; c++)
				{
					if (c == col)
					{
						continue;
					}
					m[k++] = this[r, c];
				}
			}
			float minor = m[0] * (m[4] * m[8] - m[5] * m[7])
				- m[1] * (m[3] * m[8] - m[5] * m[6])
				+ m[2] * (m[3] * m[7] - m[4] * m[6]);
			return ((row + col) % 2 == 0) ? minor : -minor;
		}

		// The inverse; the zero matrix when this one cannot be inverted.
		public Matrix4x4 inverse
		{
			get
			{
				float det = determinant;
				if (Math.Abs(det) < 1E-30f)
				{
					return zero;
				}
				Matrix4x4 r = new Matrix4x4();
				for (int row = 0; row < 4; row++)
				{
					for (int col = 0; col < 4; col++)
					{
						r[col, row] = Cofactor(row, col) / det;
					}
				}
				return r;
			}
		}

		public Vector3 MultiplyPoint3x4(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z + m03,
				m10 * v.x + m11 * v.y + m12 * v.z + m13,
				m20 * v.x + m21 * v.y + m22 * v.z + m23);
		}

		// Translation * Rotation * Scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x2 = q.x * 2f;
			float y2 = q.y * 2f;
			float z2 = q.z * 2f;
			float xx = q.x * x2;
			float yy = q.y * y2;
			float zz = q.z * z2;
			float xy = q.x * y2;
			float xz = q.x * z2;
			float yz = q.y * z2;
			float wx = q.w * x2;
			float wy = q.w * y2;
			float wz = q.w * z2;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = (1f - (yy + zz)) * s.x;
			m.m10 = (xy + wz) * s.x;
			m.m20 = (xz - wy) * s.x;
			m.m01 = (xy - wz) * s.y;
			m.m11 = (1f - (xx + zz)) * s.y;
			m.m21 = (yz + wx) * s.y;
			m.m02 = (xz + wy) * s.z;
			m.m12 = (yz - wx) * s.z;
			m.m22 = (1f - (xx + yy)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int col = 0; col < 4; col++)
				{
					r[row, col] = lhs[row, 0] * rhs[0, col] + lhs[row, 1] * rhs[1, col] + lhs[row, 2] * rhs[2, col] + lhs[row, 3] * rhs[3, col];
				}
			}
			return r;
		}

		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			for (int i = 0; i < 16; i++)
			{
				if (lhs[i] != rhs[i])
				{
					return false;
				}
			}
			return true;
		}

		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Matrix4x4 && this == (Matrix4x4)other;
		}

		public override int GetHashCode()
		{
			return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
		}

		public override string ToString()
		{
			string s = "";
			for (int row = 0; row < 4; row++)
			{
				s += string.Format(CultureInfo.InvariantCulture, "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n", this[row, 0], this[row, 1], this[row, 2], this[row, 3]);
			}
			return s;
		}
	}
}
