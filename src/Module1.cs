using System;
using System.Runtime.InteropServices;

namespace My2AFCExp
{
    /// <summary>
    /// The session state that the forms share, and the psi method that picks each condition's
    /// next stimulus. A stimulus x is the ratio of the vertical line to the horizontal one, and
    /// the observer answers 縦 > 横 with P = 1 / (1 + exp(-(x - M) / S)).
    /// </summary>
    public static unsafe class Module1
    {
        /// <summary>
        /// One condition: its grids of M and S, and its probability table over them.
        /// </summary>
        public struct Cond
        {
            public int nPresent;        // trials of this condition
            public int nM;              // points of the M grid
            public int nS;              // points of the S grid
            public double hS;           // half-length in px of the horizontal line
            public double xt1;          // the stimulus of this condition's next trial
            public int ChoosenAlt;      // 1 for 縦 > 横, 0 for 縦 < 横
            public double* M;           // the M grid, which is also the candidate stimuli
            public double* S;           // the S grid
            public double** pr;         // pr[i][j]: probability of M[i] and S[j]
        }

        public static int cx, cy, hx, hw;
        public static int trial;
        public static int* StSer;
        public static Cond* id, ic, cur;

        public static void* @new(uint n)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)n);
        }

        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }

        /// <summary>
        /// Starts both conditions afresh with the uniform prior.
        /// </summary>
        public static void Init()
        {
            id = NewCond();
            ic = NewCond();
        }

        private static Cond* NewCond()
        {
            Cond* p;
            int i, j;

            p = (Cond*)@new((uint)sizeof(Cond));
            p->nPresent = 50;
            p->nM = 31;
            p->nS = 20;
            p->hS = 100;
            p->xt1 = 1.0;
            p->ChoosenAlt = 0;
            p->M = (double*)@new((uint)(sizeof(double) * p->nM));
            p->S = (double*)@new((uint)(sizeof(double) * p->nS));
            p->pr = (double**)@new((uint)(sizeof(double*) * p->nM));
            for(j = 0; j < p->nS; j++){
                p->S[j] = 0.01 * (j + 1);
            }
            for(i = 0; i < p->nM; i++){
                p->M[i] = 0.70 + 0.02 * i;
                p->pr[i] = (double*)@new((uint)(sizeof(double) * p->nS));
                for(j = 0; j < p->nS; j++){
                    p->pr[i][j] = 1.0 / (p->nM * p->nS);
                }
            }
            return p;
        }

        /// <summary>
        /// The likelihood of answer r to stimulus x where M is M[i] and S is S[j].
        /// </summary>
        private static double lk(Cond* p, int r, double x, int i, int j)
        {
            double q;
            q = 1.0 / (1.0 + Math.Exp(-(x - p->M[i]) / p->S[j]));
            return r == 1 ? q : 1.0 - q;
        }

        /// <summary>
        /// Sets p->xt1 to the candidate after whose answer the table has the least expected
        /// entropy.
        /// </summary>
        public static void ChooseNext(Cond* p)
        {
            int k, r, i, j;
            double e, h, pt, q, best;

            best = double.MaxValue;
            for(k = 0; k < p->nM; k++){
                e = 0;
                for(r = 0; r < 2; r++){
                    // pt is P(r), and h is -sum q log q over the unnormalised posterior q, so
                    // P(r) times the entropy of the posterior is h + pt log pt.
                    pt = 0;
                    h = 0;
                    for(i = 0; i < p->nM; i++){
                        for(j = 0; j < p->nS; j++){
                            q = p->pr[i][j] * lk(p, r, p->M[k], i, j);
                            pt += q;
                            if(q > 0) h -= q * Math.Log(q);
                        }
                    }
                    if(pt > 0) e += h + pt * Math.Log(pt);
                }
                if(e < best){
                    best = e;
                    p->xt1 = p->M[k];
                }
            }
        }

        /// <summary>
        /// Records the answer p->ChoosenAlt to p->xt1 in p's table, and normalises it.
        /// </summary>
        public static void RecordAnswer(Cond* p)
        {
            int i, j;
            double t;

            t = 0;
            for(i = 0; i < p->nM; i++){
                for(j = 0; j < p->nS; j++){
                    p->pr[i][j] *= lk(p, p->ChoosenAlt, p->xt1, i, j);
                    t += p->pr[i][j];
                }
            }
            for(i = 0; i < p->nM; i++){
                for(j = 0; j < p->nS; j++){
                    p->pr[i][j] /= t;
                }
            }
        }

        /// <summary>
        /// The vertical half-length in px for stimulus x.
        /// </summary>
        public static double VertHalf(Cond* p, double x)
        {
            return p->hS * x;
        }
    }
}
