/*
 * Estimates a learner's threshold and slope by Bayesian updating over a grid. The constructor lays
 * out log-spaced grids of threshold a and slope b and puts a uniform prior over every (a, b) cell.
 * It also precomputes, for each allowed stimulus x, the predicted success probability and that
 * probability's entropy. Callers alternate getBestX, which picks the x with the largest expected
 * information gain, and update, which folds the observed answer into the posterior stored back in
 * prior. mean and confInterval read that posterior through its marginal over one parameter, where
 * 0 selects a and 1 selects b.
 */
using System;
using UnityEngine;

namespace QuateVia.adaptation
{

/// <summary>
/// All learning lives in prior, so a new instance always starts again from the uniform grid.
/// </summary>
internal class PsiModel
{

    /// <summary>
    /// The only stimulus values that update and infogain accept. They are matched by exact double
    /// equality, so callers should pass values taken from this array, such as the result of
    /// getBestX.
    /// </summary>
    private readonly double[] xvals;
    /// <summary>
    /// Candidate thresholds, spaced evenly on a log scale from astart to aend.
    /// </summary>
    private readonly double[]  a;
    /// <summary>
    /// Candidate slopes, log-spaced from bstart to bend in the same way.
    /// </summary>
    private readonly double[] b;
    /// <summary>
    /// Posterior over the grid, indexed [a index, b index]. It starts uniform, and update keeps it
    /// summing to 1.
    /// </summary>
    private readonly double[,] prior;
    /// <summary>
    /// psi_tbl[x index, a index, b index] is the predicted probability of a correct answer at that
    /// stimulus for that cell, and h_psi_tbl holds the binary entropy of the same value.
    /// </summary>
    private readonly double[,,] psi_tbl;
    private readonly double[,,] h_psi_tbl;


    public PsiModel(double[] xv, double astart, double aend, int apoints,
                    double bstart, double bend, int bpoints, double gamma, double delta)
    {
        this.xvals = xv;
        int i;
        a = new double[apoints];
        double logA = Math.Log(astart);
        // The step is the log range divided by apoints - 1, so both ends are reached: astart 1,
        // aend 100 and apoints 3 give 1, 10, 100.
        for (i = 0; i < apoints; i++, logA += (Math.Log(aend) - Math.Log(astart)) / (apoints - 1))
        {
            a[i] = Math.Exp(logA);
        }
        b = new double[bpoints];
        double logB = Math.Log(bstart);
        for (i = 0; i < bpoints; i++, logB += (Math.Log(bend) - Math.Log(bstart)) / (bpoints - 1))
        {
            b[i] = Math.Exp(logB);
        }
        prior = new double[a.GetLength(0), b.GetLength(0)];
        for (int j = 0; j < a.GetLength(0); j++)
        {
            for (i = 0; i < b.GetLength(0); i++)
            {
                // Every cell gets 1/(apoints*bpoints); a 10 by 5 grid gives 0.02 per cell.
                prior[j, i] = 1.0 / (a.GetLength(0) * b.GetLength(0));
            }
        }
        psi_tbl = new double[xvals.GetLength(0), a.GetLength(0), b.GetLength(0)];
        h_psi_tbl = new double[xvals.GetLength(0), a.GetLength(0), b.GetLength(0)];
        for (int k = 0; k < xvals.GetLength(0); k++)
        {
            for (int m = 0; m < a.GetLength(0); m++)
            {
                for (int n = 0; n < b.GetLength(0); n++)
                {
                    psi_tbl[k, m, n] = psi(xvals[k], a[m], b[n], gamma, delta);
                    // Precomputing the entropies keeps infogain to one pass over the grid per
                    // candidate x.
                    h_psi_tbl[k, m, n] = h(psi_tbl[k, m, n]);
                }
            }
        }
    }

    /// <summary>
    /// Binary entropy in bits: dividing the natural-log sum by -ln 2 gives 1 at p = 0.5 and 0 at p
    /// = 0 or 1. The 1E-100 keeps Math.Log finite when p or 1 - p is exactly 0.
    /// </summary>
    private double h(double p)
    {
        return (p * Math.Log(p + 1E-100) + (1.0 - p) * Math.Log(1.0 - p + 1E-100)) / -Math.Log(2.0);
    }

    /// <summary>
    /// Returns the posterior geometric mean of a (i = 0) or b (i = 1) by averaging log values and
    /// exponentiating; any other i returns -1. With marginal 0.5/0.5 over a = 1 and a = 100, the
    /// result is exp((0 + ln 100)/2) = 10.
    /// </summary>
    public double mean(int i)
    {
        double logSum = 0.0;
        if (i == 0)
        {
            double[] marginalA = this.marginal(i);
            for (int j = 0; j < marginalA.GetLength(0); j++)
            {
                logSum += Math.Log(a[j]) * marginalA[j];
            }
        }
        else
        {
            if (i != 1)
            {
                return -1.0;
            }
            double[] marginalB = this.marginal(i);
            for (int k = 0; k < marginalB.GetLength(0); k++)
            {
                logSum += Math.Log(b[k]) * marginalB[k];
            }
        }
        return Math.Exp(logSum);
    }

    /// <summary>
    /// For i = 0 or 1, returns [lower, upper] grid values bounding the central itv share of that
    /// marginal; any other i returns null. The lower bound adds mass upward from the first cell and
    /// stops at the cell where adding the next one would push the tail past (1 - itv)/2. The upper
    /// bound does the same downward from the last cell. With itv 0.9, each tail limit is 0.05.
    /// </summary>
    public double[] confInterval(int i, double itv)
    {
        double[] interval = new double[2];
        interval[0] = 0.0;
        interval[1] = 0.0;
        if (i == 0)
        {
            double[] marg = this.marginal(i);

            for (int j = 0; j < marg.GetLength(0); j++)
            {
                interval[0] += marg[j];
                if (j + 1 >= marg.GetLength(0) || interval[0] + marg[j + 1] > (1.0 - itv) / 2.0)
                {
                    interval[0] = a[j];
                    break;
                }
            }
            for (int k = marg.GetLength(0) - 1; k >= 0; k--)
            {
                interval[1] += marg[k];
                if (k == 0 || interval[1] + marg[k - 1] > (1.0 - itv) / 2.0)
                {
                    interval[1] = a[k];
                    break;
                }
            }
        }
        else
        {
            if (i != 1)
            {
                return null;
            }
            double[] marg = this.marginal(i);
  
            for (int j = 0; j < marg.GetLength(0); j++)
            {
                interval[0] += marg[j];
                if (j + 1 >= marg.GetLength(0) || interval[0] + marg[j + 1] > (1.0 - itv) / 2.0)
                {
                    interval[0] = b[j];
                    break;
                }
            }
            for (int k = marg.GetLength(0) - 1; k >= 0; k--)
            {
                interval[1] += marg[k];
                if (k == 0 || interval[1] + marg[k - 1] > (1.0 - itv) / 2.0)
                {
                    interval[1] = b[k];
                    break;
                }
            }
        }
        return interval;
    }

    /// <summary>
    /// Sums the 2-D posterior over the other parameter: i = 0 gives one total per a value, i = 1
    /// one total per b value, and any other i gives null.
    /// </summary>
    private double[] marginal(int i)
    {
        double[] totals;
        if (i == 0)
        {
            totals = new double[prior.GetLength(0)];
            for (int j = 0; j < prior.GetLength(0); j++)
            {
                for (int k = 0; k < prior.GetLength(1); k++)
                {
                    totals[j] += prior[j, k];
                }
            }
        }
        else
        {
            if (i != 1)
            {
                return null;
            }
            totals = new double[prior.GetLength(1)];
            for (int l = 0; l < prior.GetLength(1); l++)
            {
                for (int m = 0; m < prior.GetLength(0); m++)
                {
                    totals[l] += prior[m, l];
                }
            }
        }
        return totals;
    }

    /// <summary>
    /// Bayes step: each cell is multiplied by the likelihood of the observed answer at x, then the
    /// grid is renormalized. result 1 counts as a correct answer, and every other value is treated
    /// as an error. An x not found in xvals logs an error and leaves the posterior untouched.
    /// </summary>
    public void update(double x, int result)
    {
        int index = this.indexOf(this.xvals, x);
        if (index == -1)
        {
            Debug.LogError("Error! Can't find the x value!");
            return;
        }
        double[,] posterior = new double[this.prior.GetLength(0), this.prior.GetLength(1)];
        if (result == 1)
        {
            for (int j = 0; j < posterior.GetLength(0); j++)
            {
                for (int k = 0; k < posterior.GetLength(1); k++)
                {
                    posterior[j, k] = this.prior[j, k] * this.psi_tbl[index, j, k];
                }
            }
        }
        else
        {
            for (int l = 0; l < posterior.GetLength(0); l++)
            {
                for (int m = 0; m < posterior.GetLength(1); m++)
                {
                    posterior[l, m] = this.prior[l, m] * (1.0 - this.psi_tbl[index, l, m]);
                }
            }
        }
        // Normalizer; dividing by it restores a total of 1, so marginal, mean and infogain read
        // true probabilities.
        double total = 0.0;
        for (int n = 0; n < posterior.GetLength(0); n++)
        {
            for (int k = 0; k < posterior.GetLength(1); k++)
            {
                total += posterior[n, k];
            }
        }
        for (int i = 0; i < posterior.GetLength(0); i++)
        {
            for (int j = 0; j < posterior.GetLength(1); j++)
            {
                prior[i, j] = posterior[i, j] / total;
            }
        }
    }

    /// <summary>
    /// Expected information gain of testing at x: the entropy of the posterior-averaged success
    /// probability minus the posterior-averaged entropy of each cell's prediction. This is the
    /// mutual information between the answer and (a, b). Returns -1 for an x not in xvals.
    /// </summary>
    private double infogain(double x)
    {
        int index = indexOf(xvals, x);
        if (index == -1)
        {
            Debug.LogError("Error. The value " + x + " not found in xvals!");
            return -1.0;
        }
        double meanPsi = 0.0;
        double meanEntropy = 0.0;
        for (int i = 0; i < prior.GetLength(0); i++)
        {
            for (int j = 0; j < prior.GetLength(1); j++)
            {
                meanPsi += prior[i, j] * psi_tbl[index, i, j];
                meanEntropy += prior[i, j] * h_psi_tbl[index, i, j];
            }
        }
        return h(meanPsi) - meanEntropy;
    }

    private int indexOf(double[] values, double value)
    {
        for (int i = 0; i < values.GetLength(0); i++)
        {
            if (values[i] == value)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Weibull-shaped psychometric function. At x = 0 it equals gamma, and as x grows well past the
    /// threshold a it approaches 1 - delta; b sets how steep the rise is. With gamma 0.5, delta 0
    /// and x = a, it gives 1 - 0.5·e^-1 ≈ 0.816.
    /// </summary>
    private double psi(double x, double a, double b, double gamma, double delta)
    {
        return 1.0 - delta - (1.0 - gamma - delta) * Math.Exp(-Math.Pow(x / a, b));
    }

    /// <summary>
    /// Scans every x and keeps the one with the highest gain, so ties keep the earliest x. Only a
    /// strictly positive gain replaces the start value. If no x gains anything the result is 0.0,
    /// which update accepts only if 0.0 is itself one of the xvals.
    /// </summary>
    public double getBestX()
    {
        double bestGain = 0.0;
        double bestX = 0.0;
        for (int i = 0; i < xvals.GetLength(0); i++)
        {
            double gain = infogain(xvals[i]);
            if (gain > bestGain)
            {
                bestGain = gain;
                bestX = xvals[i];
            }
        }
        return bestX;
    }

}
}
