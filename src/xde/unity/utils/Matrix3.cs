using System;

using UnityEngine;

namespace xde.unity.utils
{
	/// <summary>
	/// this class is no more than a bag of 9 doubles, like a glorified C structure.
	/// It has public mutable fields and does not provide any kind of object-orienting goodness.
	/// </summary>

	[Serializable()]
	public class Matrix3
	{
		public double m11, m12, m13;
		public double m21, m22, m23;
		public double m31, m32, m33;

		/// <summary>
		/// m.data must hold at least nine values in row-major order.
		/// </summary>
		public void fillFromXsmMatrix(xde_types.matrix_double m){
			m11 = m.data[0];
			m12 = m.data[1];
			m13 = m.data[2];

			m21 = m.data[3];
			m22 = m.data[4];
			m23 = m.data[5];

			m31 = m.data[6];
			m32 = m.data[7];
			m33 = m.data[8];
		}

		public xde_types.matrix_double getAsXsmMatrix(){
			xde_types.matrix_double m = new xde_types.matrix_double();
			m.rows = 3;
			m.cols = 3;
			m.data = new XSMList<double>();
			m.data.Capacity = 9;
			m.data.Add(m11);
			m.data.Add(m12);
			m.data.Add(m13);
			m.data.Add(m21);
			m.data.Add(m22);
			m.data.Add(m23);
			m.data.Add(m31);
			m.data.Add(m32);
			m.data.Add(m33);

			return m;
		}

		public static Matrix3 identity(){
			var m = new Matrix3();
			m.m11 = 1; m.m12 = 0; m.m13 = 0;
			m.m21 = 0; m.m22 = 1; m.m23 = 0;
			m.m31 = 0; m.m32 = 0; m.m33 = 1;

			return m;
		}

		/// <summary>
		/// Rotation matrix of a unit quaternion with w*w folded into the diagonal; for example the
		/// identity quaternion (0,0,0,1) gives 2*1-1 = 1 on the diagonal and 0 elsewhere. A
		/// non-unit q does not give a pure rotation.
		/// </summary>
		public static Matrix3 fromRotation(Quaternion q){
			double x = q.x;
			double y = q.y;
			double z = q.z;
			double w = q.w;




			var m = new Matrix3();
			m.m11 = 2*x*x + 2*w*w - 1; m.m12 = 2*x*y - 2*z*w;     m.m13 = 2*x*z + 2*y*w;
			m.m21 = 2*x*y + 2*z*w;     m.m22 = 2*y*y + 2*w*w - 1; m.m23 = 2*y*z - 2*x*w;
			m.m31 = 2*x*z - 2*y*w;     m.m32 = 2*y*z + 2*x*w;     m.m33 = 2*z*z + 2*w*w - 1;

            return m;
		}
	}
}
