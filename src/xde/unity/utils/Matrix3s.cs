using System;

namespace xde.unity.utils
{
	/// <summary>
	/// Symmetric 3x3 matrix that stores only its upper half, row by row.
	/// getAsXsmMatrix returns the full symmetric matrix.
	/// </summary>

	[Serializable()]
	public class Matrix3s
	{

		/// <summary>
		/// Initialises a new instance of the Matrix3s class.
		/// </summary>

		public Matrix3s()
		{ 
		
		}

		/// <summary>
		/// Reads the row-major 3x3 data of m; only the upper triangle is used, so the lower
		/// triangle of m is ignored.
		/// </summary>
		public void fillFromXsmMatrix(xde_types.matrix_double m){
			m11 = m.data[0];
			m12 = m.data[1];
			m13 = m.data[2];

			m22 = m.data[4];
			m23 = m.data[5];

			m33 = m.data[8];
		}



		public double m11, m12, m13, m22, m23, m33;

		/// <summary>
		/// Writes all nine row-major entries, mirroring each off-diagonal value so that element ij
		/// equals element ji.
		/// </summary>
		public xde_types.matrix_double getAsXsmMatrix(){
			xde_types.matrix_double m = new xde_types.matrix_double();
			m.cols = 3;
			m.rows = 3;
			m.data = new XSMList<double>();
			m.data.Capacity = 9;
			m.data.Add(m11);
			m.data.Add(m12);
			m.data.Add(m13);
			m.data.Add(m12);
			m.data.Add(m22);
			m.data.Add(m23);
			m.data.Add(m13);
			m.data.Add(m23);
			m.data.Add(m33);

			return m;
		}
	}
}
