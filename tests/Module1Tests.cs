/*
 * Tests the psi method against a simulated observer, and checks that one answer shifts and
 * renormalises the table; each test starts from the uniform prior that Init sets.
 */
using System;
using My2AFCExp;
using Xunit;

// Module1 is one static session, so the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests
{
    /// <summary>
    /// Marginal mass of the M values that pass which, summed over every S column.
    /// </summary>
    static double MassOfM(Module1.Cond* p, Func<double, bool> which)
    {
        double t = 0;
        for (int i = 0; i < p->nM; i++)
            for (int j = 0; j < p->nS; j++)
                if (which(p->M[i])) t += p->pr[i][j];
        return t;
    }

    [Fact]
    public void PsiMethodEstimatesTheObserversPointOfEquality()
    {
        Module1.Init();
        Module1.Cond* p = Module1.id;
        var rnd = new Random(1);
        Module1.ChooseNext(p);
        for (int n = 0; n < p->nPresent; n++)
        {
            // The simulated observer has M = 1.04 and S = 0.02, both values on the grids, so the
            // posterior mean should land near 1.04.
            double yes = 1.0 / (1.0 + Math.Exp(-(p->xt1 - 1.04) / 0.02));
            p->ChoosenAlt = rnd.NextDouble() < yes ? 1 : 0;
            Module1.RecordAnswer(p);
            Module1.ChooseNext(p);
        }
        double mean = 0;
        for (int i = 0; i < p->nM; i++)
            for (int j = 0; j < p->nS; j++)
                mean += p->pr[i][j] * p->M[i];
        Assert.InRange(mean, 1.01, 1.07);
    }

    [Fact]
    public void AnAnswerMovesMassToTheSideItImplies()
    {
        Module1.Init();
        // Under the uniform prior, 15 of the 31 M points lie below 1.0, so below starts near 0.48;
        // a 1 answer at x = 1.0 favours M below 1.0.
        double below = MassOfM(Module1.id, m => m < 0.999), above = MassOfM(Module1.ic, m => m > 1.001);
        Module1.id->xt1 = Module1.ic->xt1 = 1.0;
        Module1.id->ChoosenAlt = 1;
        Module1.ic->ChoosenAlt = 0;
        Module1.RecordAnswer(Module1.id);
        Module1.RecordAnswer(Module1.ic);
        Assert.True(MassOfM(Module1.id, m => m < 0.999) > below + 0.1);
        Assert.True(MassOfM(Module1.ic, m => m > 1.001) > above + 0.1);
        Assert.Equal(1.0, MassOfM(Module1.id, m => true), 9);
    }
}
