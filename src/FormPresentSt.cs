/*
 * Runs a full-screen, timed series of trials, each answered with one of two buttons, and charts
 * tables held in Module1. The first Load lays out every control from the client size, calls
 * ChooseNext for id and ic, and builds StSer, a shuffled list of one code per trial. Each Ready
 * press picks cur from StSer[trial], then shows a blank screen followed by a cross. An answer
 * button sets cur->ChoosenAlt and calls CheckResponse, which records the answer. CheckResponse
 * then either prepares the next trial or, after the last one, draws the result chart.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace My2AFCExp
{
    public partial class FormPresentSt : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonVLngrH;
        private System.Windows.Forms.Button buttonVShtrH;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.Button buttonReady;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// These set the vertical scale of the chart mappers. Each PosY method sets its value to
        /// 1.5 before use, so a normalised peak of 1 sits at 1/1.5 of the plotted span.
        /// </summary>
        private double MaxM;
        private double MaxS;
        private double MeanM;
        private double MeanS;

        /// <summary>
        /// Both are double** (C# applies the pointer type to every declarator). DrawMarg and
        /// ShowImage4 reassign them to the current Cond's pr table on every call.
        /// </summary>
        private unsafe double** prx, ppost;
        private Random rnd = new Random();
        /// <summary>
        /// Zero until the first Load, which sets it to 1, so layout, ChooseNext and the shuffle run
        /// once per form instance.
        /// </summary>
        public int CkForm;
        public FormPresentSt()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected unsafe override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonVLngrH = new System.Windows.Forms.Button();
            this.buttonVShtrH = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.buttonReady = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Font = new System.Drawing.Font("MS UI Gothic", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this.buttonClose.Location = new System.Drawing.Point(253, 12);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(127, 36);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "閉じる";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonVLngrH
            // 
            this.buttonVLngrH.Font = new System.Drawing.Font("MS UI Gothic", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this.buttonVLngrH.Location = new System.Drawing.Point(208, 119);
            this.buttonVLngrH.Name = "buttonVLngrH";
            this.buttonVLngrH.Size = new System.Drawing.Size(127, 36);
            this.buttonVLngrH.TabIndex = 1;
            this.buttonVLngrH.Text = "縦 > 横";
            this.buttonVLngrH.UseVisualStyleBackColor = true;
            this.buttonVLngrH.Click += new System.EventHandler(this.buttonVLngrH_Click);
            // 
            // buttonVShtrH
            // 
            this.buttonVShtrH.Font = new System.Drawing.Font("MS UI Gothic", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this.buttonVShtrH.Location = new System.Drawing.Point(208, 185);
            this.buttonVShtrH.Name = "buttonVShtrH";
            this.buttonVShtrH.Size = new System.Drawing.Size(127, 36);
            this.buttonVShtrH.TabIndex = 2;
            this.buttonVShtrH.Text = "縦 < 横";
            this.buttonVShtrH.UseVisualStyleBackColor = true;
            this.buttonVShtrH.Click += new System.EventHandler(this.buttonVShtrH_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(56, 55);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 50);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(53, 150);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(100, 50);
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Location = new System.Drawing.Point(56, 228);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(100, 50);
            this.pictureBox3.TabIndex = 5;
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Location = new System.Drawing.Point(200, 258);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(100, 50);
            this.pictureBox4.TabIndex = 6;
            this.pictureBox4.TabStop = false;
            // 
            // buttonReady
            // 
            this.buttonReady.Font = new System.Drawing.Font("MS UI Gothic", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
            this.buttonReady.Location = new System.Drawing.Point(208, 55);
            this.buttonReady.Name = "buttonReady";
            this.buttonReady.Size = new System.Drawing.Size(127, 36);
            this.buttonReady.TabIndex = 7;
            this.buttonReady.Text = "提　示";
            this.buttonReady.UseVisualStyleBackColor = true;
            this.buttonReady.Click += new System.EventHandler(this.buttonReady_Click);
            // 
            // FormPresentSt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 353);
            this.Controls.Add(this.buttonReady);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonVShtrH);
            this.Controls.Add(this.buttonVLngrH);
            this.Controls.Add(this.buttonClose);
            this.Name = "FormPresentSt";
            this.Text = "FormPresentSt";
            this.Load += new System.EventHandler(this.FormPresentSt_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            // Application.Exit closes every open form, Form1 included.
            Application.Exit();
        }

        /// <summary>
        /// Exchanges two entries of the trial order in place. Both indexes must lie inside the
        /// buffer StSer points to.
        /// </summary>
        private unsafe void SerSwap(int a, int b, int* StSer)
        {
            int ss;
            ss = StSer[a];
            StSer[a] = StSer[b];
            StSer[b] = ss;
        }

        private unsafe void FormPresentSt_Load(object sender, System.EventArgs e)
        {
            Graphics g = null;
            string s;
            Brush WB = null;
            uint mbsize;
            int ssi = 0, x;
            Font font = null;
            Brush WB2 = null;
            Pen Bpen = null;

            s = null;

            if(CkForm == 0){
                CkForm = 1;

                // The window is maximised and updated first, so ClientSize already holds the
                // full-screen size that every position below is computed from.
                WindowState = FormWindowState.Maximized;
                this.Update();

                pictureBox1.Top = 0; pictureBox1.Left = 0;

                pictureBox1.Width = this.ClientSize.Width;
                // cx and cy are the centre of pictureBox1, e.g. a 1920x1080 client gives cx = 960
                // and cy = 540.
                Module1.cx = pictureBox1.Width / 2;

                pictureBox1.Height = this.ClientSize.Height;
                Module1.cy = pictureBox1.Height / 2;


                // These split the height 7:8, e.g. a height of 1080 gives hx = 504 and hw = 576.
                Module1.hx = (int)(pictureBox1.Height * 7.0 / 15.0);
                Module1.hw = (int)(pictureBox1.Height * 8.0 / 15.0);

                // pictureBox1 fills the client area and is the canvas for messages, blank screens
                // and the cross.
                pictureBox1.Image = new Bitmap(pictureBox1.Width, pictureBox1.Width);
                g = Graphics.FromImage(pictureBox1.Image);

                WB = new SolidBrush(System.Drawing.Color.White);
                g.FillRectangle(WB, 0, 0, pictureBox1.Width, pictureBox1.Height);
                pictureBox1.BringToFront();

                // Each prior chart is a fifth of the height at 4:3, e.g. 216 by 288 pixels at
                // height 1080. pictureBox2 sits bottom-right and pictureBox3 bottom-left.
                pictureBox2.Height = this.ClientSize.Height / 5;
                pictureBox2.Width = (int)(pictureBox2.Height * 4.0 / 3.0);
                pictureBox2.Top = this.ClientSize.Height - pictureBox2.Height;
                pictureBox2.Left = this.ClientSize.Width - pictureBox2.Width;
                pictureBox2.Image = new Bitmap(pictureBox2.Width, pictureBox2.Width);
                g = Graphics.FromImage(pictureBox2.Image);
                g.FillRectangle(WB, 0, 0, pictureBox2.Width, pictureBox2.Height);
                Bpen = new Pen(System.Drawing.Color.Black);
                g.DrawRectangle(Bpen, 0, 0, pictureBox2.Width - 1, pictureBox2.Height - 1);
                pictureBox2.BringToFront();


                pictureBox3.Height = this.ClientSize.Height / 5;
                pictureBox3.Width = (int)(pictureBox3.Height * 4.0 / 3.0);
                pictureBox3.Top = this.ClientSize.Height - pictureBox3.Height;
                pictureBox3.Left = 0;
                pictureBox3.Image = new Bitmap(pictureBox3.Width, pictureBox3.Width);
                g = Graphics.FromImage(pictureBox3.Image);
                g.FillRectangle(WB, 0, 0, pictureBox3.Width, pictureBox3.Height);
                g.DrawRectangle(Bpen, 0, 0, pictureBox3.Width - 1, pictureBox3.Height - 1);
                pictureBox3.BringToFront();


                // The result chart is three fifths of the height at 4:3, centred horizontally and
                // a tenth of the height from the top. It stays hidden until ShowImage4.
                pictureBox4.Height = (int)(this.ClientSize.Height * 3.0 / 5.0);
                pictureBox4.Width = (int)(pictureBox4.Height * 4.0 / 3.0);
                pictureBox4.Top = (int)(this.ClientSize.Height / 10.0);
                pictureBox4.Left = (this.ClientSize.Width - pictureBox4.Width) / 2;
                pictureBox4.Image = new Bitmap(pictureBox4.Width, pictureBox4.Width);
                g = Graphics.FromImage(pictureBox4.Image);
                g.FillRectangle(WB, 0, 0, pictureBox4.Width, pictureBox4.Height);
                pictureBox4.Hide();


                // Ready is centred at three quarters of the height. The answer buttons sit at one
                // third and one half of the height, two button widths in from the right.
                buttonReady.Top = (int)(this.ClientSize.Height * 3 / 4.0);
                buttonReady.Left = (this.ClientSize.Width - buttonReady.Width) / 2;
                buttonReady.BringToFront();

                buttonVLngrH.Top = (int)(this.ClientSize.Height / 3.0);
                buttonVLngrH.Left = this.ClientSize.Width - buttonVLngrH.Width * 2;
                buttonVLngrH.BringToFront();

                buttonVShtrH.Top = (int)(this.ClientSize.Height * 1.5 / 3.0);
                buttonVShtrH.Left = this.ClientSize.Width - buttonVLngrH.Width * 2;
                buttonVShtrH.BringToFront();

                buttonClose.Top = 0;
                buttonClose.Left = this.ClientSize.Width - buttonClose.Width;
                buttonClose.BringToFront();


                // The message is drawn and Update is called before the ChooseNext calls, so it is
                // on screen while they run.
                pictureBox1.BringToFront();
                pictureBox1.Image = pictureBox1.Image;
                g = Graphics.FromImage(pictureBox1.Image);
                // Text height is a thirtieth of the client height in pixels, e.g. 36 px at 1080.
                font = new Font("ＭＳ ゴシック", this.ClientSize.Height / 30, GraphicsUnit.Pixel);
                WB2 = new SolidBrush(System.Drawing.Color.Black);
                s = "I am calculating.";
                SizeF sz = g.MeasureString(s, font);
                g.DrawString(s, font, WB2, (float)((this.ClientSize.Width - sz.Width) / 2.0), this.ClientSize.Height / 2);
                this.Update();

                // Both Cond entries get ChooseNext before any trial. trial then starts at 0, which
                // the progress text shows as 1.
                Module1.ChooseNext(Module1.id);
                Module1.ChooseNext(Module1.ic);
                Module1.trial = 0;

                pictureBox1.Image = pictureBox1.Image;
                g.FillRectangle(WB, 0, 0, pictureBox1.Width, pictureBox1.Height);
                 // The total is twice id->nPresent, matching the StSer fill below, e.g. nPresent =
                 // 20 gives the text 1/40.
                 ssi = Module1.id->nPresent*2;
                 s = (Module1.trial + 1).ToString() + "/" + ssi.ToString();
                sz = g.MeasureString(s, font);
                g.DrawString(s, font, WB2, (float)((this.ClientSize.Width - sz.Width) / 2.0), this.ClientSize.Height / 2);

                ShowPrior1();
                ShowPrior2();


                buttonReady.BringToFront();
                buttonReady.Focus();


                // StSer needs nPresent*2 ints of 4 bytes each, e.g. 160 bytes for nPresent = 20. A
                // product beyond uint.MaxValue is held at uint.MaxValue rather than wrapping.
                mbsize = (uint)(Module1.id->nPresent)*2;
                if(mbsize <= uint.MaxValue / sizeof(int)){
                    mbsize *= sizeof(int);
                }
                else {
                    mbsize = uint.MaxValue;
                }
                // The buffer is kept in Module1.StSer and read by buttonReady_Click at index
                // trial.
                Module1.StSer = (int*)Module1.@new(mbsize);

				// The first half gets code 1 and the second half code 2, so there are exactly
				// nPresent of each before shuffling, e.g. 1,1,2,2 for nPresent = 2.
				for(x = 0; x < Module1.id->nPresent; x++){
                    Module1.StSer[x] = 1;
                    Module1.StSer[Module1.id->nPresent+x] = 2;
                }

				// This walks from the last index down to 1 and swaps each entry with the index
				// RandomIndex returns. That index must lie between 0 and ssi.
				for(ssi = Module1.id->nPresent*2-1; ssi>0; ssi--){
					// This is the Fisher–Yates shuffle. Because RandomIndex(ssi) may return ssi
					// itself, an entry can stay where it is. Swaps only reorder entries, so the
					// counts of 1s and 2s are kept.
					SerSwap(ssi, RandomIndex(ssi), Module1.StSer);
				}
            }
        }

		/// <summary>
		/// Maps index i across the chart width, from 0 at the left edge to nM-1 at the
		/// right edge. The count must be above 1.
		/// </summary>
		private unsafe int PosXM1(int i)
		{
			int a;
			// For example, nM = 11 on a 288-pixel chart puts i = 5 at 288*5/10 = 144.
			a = (int)(pictureBox2.Width * (double)i/(Module1.id->nM-1));

			return a;
		}
		/// <summary>
		/// Larger values map to higher rows. With height 216, v = 1 gives 216 - 0.9*216/1.5 = 86
		/// after truncation, and v = 0 gives the bottom edge at 216.
		/// </summary>
		private int PosYM1(double v)
		{
			int a;
			MaxM = 1.5;

			a = (int)(pictureBox2.Height - 0.9*pictureBox2.Height*v/(MaxM));
			return a;
		}

		private unsafe int PosXS1(int i)
		{
			int a;
			a = (int)(pictureBox2.Width * (double)i/(Module1.id->nS-1));

			return a;
		}
		private int PosYS1(double v)
		{
			int a;
			MaxS = 1.5;

			a = (int)(pictureBox2.Height - 0.9*pictureBox2.Height*v/(MaxS));
			return a;
		}


		/// <summary>
		/// PosXM2 through PosYS2 repeat the chart-1 mappings on pictureBox3, with point counts
		/// taken from ic.
		/// </summary>
		private unsafe int PosXM2(int i)
		{
			int a;
			a = (int)(pictureBox3.Width * (double)i/(Module1.ic->nM-1));

			return a;
		}

		private int PosYM2(double v)
		{
			int a;
			MaxM = 1.5;

			a = (int)(pictureBox3.Height - 0.9*pictureBox3.Height*v/(MaxM));
			return a;
		}

		private unsafe int PosXS2(int i)
		{
			int a;
			a = (int)(pictureBox3.Width * (double)i/(Module1.ic->nS-1));

			return a;
		}

		private int PosYS2(double v)
		{
			int a;
			MaxS = 1.5;

			a = (int)(pictureBox3.Height - 0.9*pictureBox3.Height*v/(MaxS));
			return a;
		}

		/// <summary>
		/// Point counts come from ic even when ShowImage4 draws id's curves. id's curves span the
		/// full width exactly only when id has the same nM and nS as ic.
		/// </summary>
		private unsafe int PosXM4(int i)
		{
			int a;
			a = (int)(pictureBox4.Width * (double)i/(Module1.ic->nM-1));

			return a;
		}

		/// <summary>
		/// A tenth of the height is left at the bottom, and a peak of 1 lands at 0.9h - 0.75h/1.5 =
		/// 0.4h, e.g. 259 for h = 648.
		/// </summary>
		private int PosYM4(double v)
		{
			int a;
			MaxM = 1.5;

			a = (int)(pictureBox4.Height*0.9 - 0.75*pictureBox4.Height*v/(MaxM));
			return a;
		}

		private unsafe int PosXS4(int i)
		{
			int a;
			a = (int)(pictureBox4.Width * (double)i/(Module1.ic->nS-1));

			return a;
		}
		private int PosYS4(double v)
		{
			int a;
			MaxS = 1.5;

			a = (int)(pictureBox4.Height*0.9 - 0.75*pictureBox4.Height*v/(MaxS));
			return a;
		}

		/// <summary>
		/// A random index from 0 to n inclusive.
		/// </summary>
		private int RandomIndex(int n)
		{
			// Next excludes its upper bound, hence the + 1.
			return rnd.Next(n + 1);
		}

		/// <summary>
		/// Draws the marginals of M (the sum of each row) and of S (the sum of each column) of
		/// p's table, each divided by its largest value so that its peak is drawn at 1.
		/// </summary>
		private unsafe void DrawMarg(Graphics g, Module1.Cond* p, Pen PM, Pen PS, Func<int, int> xm, Func<double, int> ym, Func<int, int> xs, Func<double, int> ys)
		{
			int i, j;
			double mx = 0, sx = 0;
			// The sum buffers are stack-allocated and are released when the method returns.
			double* mm = stackalloc double[p->nM];
			double* ms = stackalloc double[p->nS];

			prx = p->pr;
			for(j = 0; j < p->nS; j++){
				ms[j] = 0;
			}
			// Row sums go to mm and column sums to ms. E.g. the table {{0.1,0.3},{0.2,0.4}} gives
			// mm = {0.4,0.6} and mx = 0.6, so M is drawn at heights 0.67 and 1.
			for(i = 0; i < p->nM; i++){
				mm[i] = 0;
				for(j = 0; j < p->nS; j++){
					mm[i] += prx[i][j];
					ms[j] += prx[i][j];
				}
				mx = Math.Max(mx, mm[i]);
			}
			for(j = 0; j < p->nS; j++){
				sx = Math.Max(sx, ms[j]);
			}
			// Each curve joins neighbouring points with line segments, so a marginal with a single
			// point draws nothing.
			for(i = 1; i < p->nM; i++){
				g.DrawLine(PM, xm(i - 1), ym(mm[i - 1] / mx), xm(i), ym(mm[i] / mx));
			}
			for(j = 1; j < p->nS; j++){
				g.DrawLine(PS, xs(j - 1), ys(ms[j - 1] / sx), xs(j), ys(ms[j] / sx));
			}
		}

		/// <summary>
		/// Redraws a prior chart with p's current table, then shows it in front of pictureBox1.
		/// </summary>
		private unsafe void ShowPrior(PictureBox pb, Module1.Cond* p, Func<int, int> xm, Func<double, int> ym, Func<int, int> xs, Func<double, int> ys)
		{
			// The chart is cleared, framed and redrawn from scratch each time, so earlier curves
			// never accumulate.
			Graphics g = Graphics.FromImage(pb.Image);
			g.FillRectangle(Brushes.White, 0, 0, pb.Width, pb.Height);
			g.DrawRectangle(Pens.Black, 0, 0, pb.Width - 1, pb.Height - 1);
			DrawMarg(g, p, Pens.Red, Pens.Blue, xm, ym, xs, ys);
			g.Dispose();
			// Reassigning Image makes the PictureBox repaint the bitmap that was just drawn into.
			pb.Image = pb.Image;
			pb.Show();
			pb.BringToFront();
		}

		private unsafe void ShowPrior1()
		{
			ShowPrior(pictureBox2, Module1.id, PosXM1, PosYM1, PosXS1, PosYS1);
		}

		private unsafe void ShowPrior2()
		{
			ShowPrior(pictureBox3, Module1.ic, PosXM2, PosYM2, PosXS2, PosYS2);
		}

		/// <summary>
		/// The result chart: the final marginals of both conditions, and their posterior means of
		/// M and S as text.
		/// </summary>
		private unsafe void ShowImage4()
		{
			// Both Cond entries are drawn over one another: id in red and orange, ic in blue and
			// green. Their text lines are stacked one font height apart.
			Graphics g = Graphics.FromImage(pictureBox4.Image);
			Font font = new Font("ＭＳ ゴシック", this.ClientSize.Height / 30, GraphicsUnit.Pixel);
			Module1.Cond* p;
			Pen[] PM = { Pens.Red, Pens.Blue };
			Pen[] PS = { Pens.Orange, Pens.Green };
			Brush[] PB = { Brushes.Red, Brushes.Blue };
			string[] name = { "id", "ic" };
			int k, i, j;

			g.FillRectangle(Brushes.White, 0, 0, pictureBox4.Width, pictureBox4.Height);
			g.DrawRectangle(Pens.Black, 0, 0, pictureBox4.Width - 1, pictureBox4.Height - 1);
			for(k = 0; k < 2; k++){
				p = (k == 0) ? Module1.id : Module1.ic;
				DrawMarg(g, p, PM[k], PS[k], PosXM4, PosYM4, PosXS4, PosYS4);

				ppost = p->pr;
				MeanM = 0;
				MeanS = 0;
				// Each grid value is weighted by its cell of pr. E.g. all four cells 0.25 with M =
				// {1,3} gives MeanM = 2. No normalisation is done, so the results are means only
				// if pr sums to 1.
				for(i = 0; i < p->nM; i++){
					for(j = 0; j < p->nS; j++){
						MeanM += ppost[i][j] * p->M[i];
						MeanS += ppost[i][j] * p->S[j];
					}
				}
				g.DrawString(name[k] + ": M = " + MeanM.ToString("F3") + ", S = " + MeanS.ToString("F3"), font, PB[k], 10, 10 + k * font.Height);
			}
			g.Dispose(); font.Dispose();
			pictureBox4.Image = pictureBox4.Image;
			pictureBox4.Show();
			pictureBox4.BringToFront();
		}


		/// <summary>
		/// Busy-waits for i milliseconds on the UI thread. No messages are handled in that time, so
		/// the screen shows only what the last DoEvents painted.
		/// </summary>
		public void MyWait(int i)
		{
			unchecked {
				uint t1;
				int t2;

				// Under unchecked arithmetic, t1 + i is compared as a signed int. E.g. t1 = 1000
				// and i = 500 loops until the tick count reaches 1500.
				t1 = Module1.GetTickCount();
				do
				{
					t2 = (int)Module1.GetTickCount();
				} while(t2 < (int)t1+i);
			}
		}


		private unsafe void buttonReady_Click(object sender, System.EventArgs e)
		{
			Graphics g = null;
			double x,y;
			Pen Wpen;
			Brush wb = null;
			Wpen = null;

			// An entry of 1 selects id for this trial and any other value selects ic.
			if(Module1.StSer[Module1.trial] == 1){
				// Every later step of this trial reads cur, from VertHalf below to RecordAnswer in
				// CheckResponse.
				Module1.cur = Module1.id;
			}
			else {
				Module1.cur = Module1.ic;
			}
			// Ready and both prior charts are hidden so that only pictureBox1 shows during the
			// stimulus.
			buttonReady.Hide();
			pictureBox2.Hide(); // Ｈｉｓｔｏｇｒａｍを隠す
			pictureBox3.Hide(); // Ｈｉｓｔｏｇｒａｍを隠す


			pictureBox1.BringToFront();
			pictureBox1.Image.Dispose();
			pictureBox1.Image = new Bitmap(pictureBox1.Width, pictureBox1.Width);
			g = Graphics.FromImage(pictureBox1.Image);
			wb = new SolidBrush(System.Drawing.Color.White);
			g.FillRectangle(wb, 0, 0, pictureBox1.Width, pictureBox1.Height);

			// DoEvents must come before each wait, or the blank screen and the cross would never
			// be painted.
			Application.DoEvents();

			// The sequence is a 500 ms blank, 2000 ms with the cross, then a blank screen with the
			// answer buttons.
			MyWait(500);
			
			x = pictureBox1.Width/2.0;
			y = pictureBox1.Height/2.0;
			Wpen = new Pen(System.Drawing.Color.Black, 3.0f);
			pictureBox1.Image = pictureBox1.Image;


			// The horizontal half-length is id->hS whatever cur is. The vertical half-length comes
			// from VertHalf for cur and its xt1. Both bars are centred on pictureBox1.
			g.DrawLine(Wpen, (int)(x - Module1.id->hS), (int)y, (int)(x+Module1.id->hS), (int)y);
			g.DrawLine(Wpen, (int)x, (int)(y - Module1.VertHalf(Module1.cur, Module1.cur->xt1)), (int)x, (int)(y+Module1.VertHalf(Module1.cur, Module1.cur->xt1)));

			this.Text = "xt1 = " + Module1.cur->xt1;

			Application.DoEvents();

			MyWait(2000);

			pictureBox1.Image = pictureBox1.Image;
			g.FillRectangle(wb, 0, 0, pictureBox1.Width, pictureBox1.Height);
			g.Dispose(); wb.Dispose(); Wpen.Dispose();

			this.Update();
			buttonVLngrH.BringToFront();
			buttonVLngrH.Show();
			buttonVShtrH.BringToFront();
			buttonVShtrH.Show();
		}

		private unsafe void CheckResponse()
		{
			Graphics g = null, g2;
			string s;
			int ssi;
			Font font = null, font2 = null;
			Brush WB2 = null, WB3, WB = null, hB;
			WB3 = null;
			s = null;
			hB = null;

			// Hiding the answer buttons at once prevents a second click for the same trial.
			buttonVLngrH.Hide();
			buttonVShtrH.Hide();
			// RecordAnswer is called on cur before any other step, while cur still refers to the
			// trial that was just answered.
			Module1.RecordAnswer(Module1.cur);

			ssi = Module1.id->nPresent*2;
			// For example, with 40 trials the answers at trials 0 to 38 lead on to another trial,
			// and the answer at trial 39 ends the run.
			if(Module1.trial < ssi-1){
				pictureBox1.BringToFront();
				pictureBox1.Image.Dispose();
				pictureBox1.Image = new Bitmap(pictureBox1.Width, pictureBox1.Width);
				g = Graphics.FromImage(pictureBox1.Image);
				WB = new SolidBrush(System.Drawing.Color.White);
				g.FillRectangle(WB, 0, 0, pictureBox1.Width, pictureBox1.Height);
				this.Update();

				pictureBox1.Image = pictureBox1.Image;
				g.Dispose();
				g = Graphics.FromImage(pictureBox1.Image);
				font = new Font("ＭＳ ゴシック", this.ClientSize.Height / 30, GraphicsUnit.Pixel);
				WB2 = new SolidBrush(System.Drawing.Color.Black);
				s = "I am calculating.";
				SizeF sz = g.MeasureString(s, font);
				g.DrawString(s, font, WB2, (float)((this.ClientSize.Width - sz.Width) / 2.0), this.ClientSize.Height / 2);
				this.Update();

				// ChooseNext runs only for cur, so the other Cond stays as its last ChooseNext
				// call left it.
				Module1.ChooseNext(Module1.cur);

				// trial is advanced after ChooseNext, so the progress text shows the next trial number.
				Module1.trial = Module1.trial + 1;


				pictureBox1.Image = pictureBox1.Image;
				g.FillRectangle(WB, 0, 0, pictureBox1.Width, pictureBox1.Height);
				ssi = Module1.id->nPresent*2;
				s = (Module1.trial + 1).ToString() + "/" + ssi.ToString();
				sz = g.MeasureString(s, font);
				g.DrawString(s, font, WB2, (float)((this.ClientSize.Width - sz.Width) / 2.0), this.ClientSize.Height / 2);
				g.Dispose(); WB.Dispose(); WB2.Dispose(); font.Dispose();


				// Both prior charts are redrawn from the current tables before Ready returns.
				ShowPrior1();
				ShowPrior2();


				buttonReady.BringToFront();
				buttonReady.Show();
			}
			else {
				// Final branch: shows the end message for two seconds, then the last prior charts
				// and the result chart, and leaves only the close button.
				pictureBox1.BringToFront();
				pictureBox1.Image.Dispose();
				pictureBox1.Image = new Bitmap(pictureBox1.Width, pictureBox1.Width);
				g2 = Graphics.FromImage(pictureBox1.Image);
				hB = new SolidBrush(System.Drawing.Color.White);
				g2.FillRectangle(hB, 0, 0, pictureBox1.Width, pictureBox1.Height);
				this.Update();

				pictureBox1.Image = pictureBox1.Image;
				g2.Dispose();
				g2 = Graphics.FromImage(pictureBox1.Image);
				font2 = new Font("ＭＳ ゴシック", this.ClientSize.Height / 20, GraphicsUnit.Pixel);
				WB3 = new SolidBrush(System.Drawing.Color.Black);
				s = "The experiment ended.";
				SizeF sz = g2.MeasureString(s, font2);
				g2.DrawString(s, font2, WB3, (float)((this.ClientSize.Width - sz.Width) / 2.0), this.ClientSize.Height / 2);
				// DoEvents paints the end message before the busy wait blocks the UI thread.
				Application.DoEvents();

				MyWait(2000);

				pictureBox1.Image = pictureBox1.Image;
				g2.FillRectangle(hB, 0, 0, pictureBox1.Width, pictureBox1.Height);
				g2.Dispose(); hB.Dispose(); WB3.Dispose(); font2.Dispose();

				ShowPrior1();
				ShowPrior2();
				this.Update();
				ShowImage4();

				buttonClose.BringToFront();
				buttonClose.Show();
			}
		}
		private unsafe void buttonVLngrH_Click(object sender, System.EventArgs e)
		{
			// ChoosenAlt is 1 here and 0 for buttonVShtrH. It must be set before CheckResponse
			// passes cur to RecordAnswer.
			Module1.cur->ChoosenAlt = 1;

			CheckResponse();
		}

		private unsafe void buttonVShtrH_Click(object sender, System.EventArgs e)
		{
			Module1.cur->ChoosenAlt = 0;
			CheckResponse();
		}

	}
}
