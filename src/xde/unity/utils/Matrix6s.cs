/*
 * Stores a symmetric 6×6 matrix as its 21 upper-triangle entries. getAsXsmMatrix expands them into
 * all 36 values of a matrix_double, row by row, and reads entry (j,i) from field mij when j is
 * greater than i.
 */
using System;

namespace xde.unity.utils
{
	/// <summary>
	/// Symmetric 6x6 matrix that stores only its upper half, row by row.
	/// getAsXsmMatrix returns the full symmetric matrix.
	/// </summary>

	[Serializable()]
	public class Matrix6s
	{

		public double m11, m12, m13, m14, m15, m16;
		public double m22, m23, m24, m25, m26;
		public double m33, m34, m35, m36; 
		public double m44, m45, m46;
		public double m55, m56;
		public double m66;

		/// <summary>
		/// Example: row 2 is m12, m22, m23, m24, m25, m26, so its first value is the mirrored m12.
		/// The diagonal entries m11 to m66 appear once each.
		/// </summary>
		public xde_types.matrix_double getAsXsmMatrix(){
			xde_types.matrix_double m = new xde_types.matrix_double();
			m.rows = 6;
			m.cols = 6;
			m.data = new XSMList<double>();
			m.data.Capacity = 36;
			m.data.Add(m11);
			m.data.Add(m12);
			m.data.Add(m13);
			m.data.Add(m14);
			m.data.Add(m15);
			m.data.Add(m16);
			m.data.Add(m12);
			m.data.Add(m22);
			m.data.Add(m23);
			m.data.Add(m24);
			m.data.Add(m25);
			m.data.Add(m26);
			m.data.Add(m13);
			m.data.Add(m23);
			m.data.Add(m33);
			m.data.Add(m34);
			m.data.Add(m35);
			m.data.Add(m36);
			m.data.Add(m14);
			m.data.Add(m24);
			m.data.Add(m34);
			m.data.Add(m44);
			m.data.Add(m45);
			m.data.Add(m46);
			m.data.Add(m15);
			m.data.Add(m25);
			m.data.Add(m35);
			m.data.Add(m45);
			m.data.Add(m55);
			m.data.Add(m56);
			m.data.Add(m16);
			m.data.Add(m26);
			m.data.Add(m36);
			m.data.Add(m46);
			m.data.Add(m56);
			m.data.Add(m66);

			return m;
		}

	}
}
