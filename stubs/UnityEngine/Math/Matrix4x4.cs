// Stand-in for UnityEngine's Matrix4x4 (Unity itself is absent): real 4x4 matrix maths (column vectors, mRowColumn fields), only the members the game and the object model call.
using System;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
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

        // Column-major index, as in Unity: index = row + column * 4.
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

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        // Translation * rotation * scale: maps a local point to its parent's space.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 right = q * new Vector3(s.x, 0f, 0f);
            Vector3 up = q * new Vector3(0f, s.y, 0f);
            Vector3 forward = q * new Vector3(0f, 0f, s.z);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = right.x;
            m.m10 = right.y;
            m.m20 = right.z;
            m.m01 = up.x;
            m.m11 = up.y;
            m.m21 = up.z;
            m.m02 = forward.x;
            m.m12 = forward.y;
            m.m22 = forward.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        // The inverse matrix, or the zero matrix when this one is singular (as Unity does).
        public Matrix4x4 inverse
        {
            get
            {
                double s0 = (double)m00 * m11 - (double)m10 * m01;
                double s1 = (double)m00 * m12 - (double)m10 * m02;
                double s2 = (double)m00 * m13 - (double)m10 * m03;
                double s3 = (double)m01 * m12 - (double)m11 * m02;
                double s4 = (double)m01 * m13 - (double)m11 * m03;
                double s5 = (double)m02 * m13 - (double)m12 * m03;
                double c5 = (double)m22 * m33 - (double)m32 * m23;
                double c4 = (double)m21 * m33 - (double)m31 * m23;
                double c3 = (double)m21 * m32 - (double)m31 * m22;
                double c2 = (double)m20 * m33 - (double)m30 * m23;
                double c1 = (double)m20 * m32 - (double)m30 * m22;
                double c0 = (double)m20 * m31 - (double)m30 * m21;
                double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
                Matrix4x4 r = new Matrix4x4();
                if (Math.Abs(det) < 1E-30)
                {
                    return r;
                }
                double k = 1.0 / det;
                r.m00 = (float)((m11 * c5 - m12 * c4 + m13 * c3) * k);
                r.m01 = (float)((-m01 * c5 + m02 * c4 - m03 * c3) * k);
                r.m02 = (float)((m31 * s5 - m32 * s4 + m33 * s3) * k);
                r.m03 = (float)((-m21 * s5 + m22 * s4 - m23 * s3) * k);
                r.m10 = (float)((-m10 * c5 + m12 * c2 - m13 * c1) * k);
                r.m11 = (float)((m00 * c5 - m02 * c2 + m03 * c1) * k);
                r.m12 = (float)((-m30 * s5 + m32 * s2 - m33 * s1) * k);
                r.m13 = (float)((m20 * s5 - m22 * s2 + m23 * s1) * k);
                r.m20 = (float)((m10 * c4 - m11 * c2 + m13 * c0) * k);
                r.m21 = (float)((-m00 * c4 + m01 * c2 - m03 * c0) * k);
                r.m22 = (float)((m30 * s4 - m31 * s2 + m33 * s0) * k);
                r.m23 = (float)((-m20 * s4 + m21 * s2 - m23 * s0) * k);
                r.m30 = (float)((-m10 * c3 + m11 * c1 - m12 * c0) * k);
                r.m31 = (float)((m00 * c3 - m01 * c1 + m02 * c0) * k);
                r.m32 = (float)((-m30 * s3 + m31 * s1 - m32 * s0) * k);
                r.m33 = (float)((m20 * s3 - m21 * s1 + m22 * s0) * k);
                return r;
            }
        }

        // Transforms a position, with the projective divide.
        public Vector3 MultiplyPoint(Vector3 v)
        {
            Vector3 r = MultiplyPoint3x4(v);
            float w = m30 * v.x + m31 * v.y + m32 * v.z + m33;
            return r / w;
        }

        // Transforms a position by an affine matrix (no projective divide).
        public Vector3 MultiplyPoint3x4(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z + m03,
                m10 * v.x + m11 * v.y + m12 * v.z + m13,
                m20 * v.x + m21 * v.y + m22 * v.z + m23);
        }

        // Transforms a direction: translation is ignored.
        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    r[row, column] = lhs[row, 0] * rhs[0, column] + lhs[row, 1] * rhs[1, column] + lhs[row, 2] * rhs[2, column] + lhs[row, 3] * rhs[3, column];
                }
            }
            return r;
        }

        /// <summary>
        /// This compares each element exactly, through Equals, so NaN equals NaN. Unity's operator
        /// instead compares the four columns as Vector4s, which treats nearly equal values as equal
        /// and NaN as unequal.
        /// </summary>
        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return !lhs.Equals(rhs);
        }

        public bool Equals(Matrix4x4 other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (!this[i].Equals(other[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object other)
        {
            return other is Matrix4x4 && Equals((Matrix4x4)other);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 16; i++)
            {
                hash = hash * 31 + this[i].GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int row = 0; row < 4; row++)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n", this[row, 0], this[row, 1], this[row, 2], this[row, 3]);
            }
            return sb.ToString();
        }
    }
}
