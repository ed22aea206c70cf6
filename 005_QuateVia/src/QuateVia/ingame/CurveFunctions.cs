/*
 * Least-squares polynomial fitting for the trial count estimate: FindPolynomialLeastSquaresFit
 * gives the coefficients (constant first) of the polynomial of the given degree that best fits
 * the points, and F evaluates such a polynomial at x.
 */
using System.Collections.Generic;

public static class CurveFunctions
{
	public struct PointF
	{
		public float X;
		public float Y;

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	public static double F(List<double> coeffs, double x)
	{
		double total = 0;
		double xPower = 1;
		for (int i = 0; i < coeffs.Count; i++)
		{
			total += coeffs[i] * xPower;
			xPower *= x;
		}
		return total;
	}

	// Solves the normal equations (sum of x^(j+k)) * a = (sum of y * x^j) by Gaussian elimination.
	public static List<double> FindPolynomialLeastSquaresFit(List<PointF> points, int degree)
	{
		int n = degree + 1;
		double[,] m = new double[n, n + 1];
		for (int j = 0; j < n; j++)
		{
			for (int k = 0; k < n; k++)
			{
				double sum = 0;
				foreach (PointF p in points) sum += System.Math.Pow(p.X, j + k);
				m[j, k] = sum;
			}
			double rhs = 0;
			foreach (PointF p in points) rhs += p.Y * System.Math.Pow(p.X, j);
			m[j, n] = rhs;
		}
		for (int col = 0; col < n; col++)
		{
			int pivot = col;
			for (int r = col + 1; r < n; r++)
				if (System.Math.Abs(m[r, col]) > System.Math.Abs(m[pivot, col])) pivot = r;
			for (int c = 0; c <= n; c++)
			{
				double t = m[col, c]; m[col, c] = m[pivot, c]; m[pivot, c] = t;
			}
			if (m[col, col] == 0) continue;
			for (int r = 0; r < n; r++)
			{
				if (r == col) continue;
				double f = m[r, col] / m[col, col];
				for (int c = col; c <= n; c++) m[r, c] -= f * m[col, c];
			}
		}
		List<double> coeffs = new List<double>();
		for (int j = 0; j < n; j++) coeffs.Add(m[j, j] == 0 ? 0 : m[j, n] / m[j, j]);
		return coeffs;
	}
}
