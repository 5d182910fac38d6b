using System;

namespace xde.unity.utils
{
    /// <summary>
    /// a struct of six doubles.
    /// </summary>

	[Serializable]
	public struct Vector6
	{
		//actually used to wrap external inputs
		public double[] values;

		/// <summary>
		/// Always allocates a fresh six-element array; a default-constructed Vector6 has a null
		/// values array.
		/// </summary>
		public Vector6(double a, double b, double c, double d, double e,double f) { 
			values = new double[6]; values[0] = a; values[1] = b; values[2] = c;
			values[3] = d; values[4] = e; values[5] = f;
		}

		public static Vector6 Zero {
			get {
				return new Vector6 () {values = new double[6]};
			}
		}
	}
}
