/*
 * Drives the forms by clicking their buttons: GO must open exactly one presentation window, and a
 * session of two trials per condition must end showing the result chart and the close button.
 */
using System.Linq;
using System.Windows.Forms;
using My2AFCExp;
using Xunit;

// These open real windows: run them under an X display (xvfb-run).
public unsafe class FormTests
{
    static void Click(Form f, string name)
    {
        ((Button)f.Controls[name]).PerformClick();
    }

    [Fact]
    public void GoOpensThePresentationWindow()
    {
        var start = new Form1();
        start.Show();
        Click(start, "buttonGO");
        var shown = Application.OpenForms.OfType<FormPresentSt>().ToList();
        Assert.Single(shown);
        shown[0].Close();
        start.Close();
    }

    [Fact]
    public void SessionRunsEveryTrialAndEndsWithTheResultChart()
    {
        Module1.Init();
        // Two trials per condition make four in all, so the loop below answers four times,
        // alternating the two answers.
        Module1.id->nPresent = Module1.ic->nPresent = 2;
        var f = new FormPresentSt();
        f.Show();
        for (int n = 0; n < 4; n++)
        {
            Click(f, "buttonReady");
            Click(f, n % 2 == 0 ? "buttonVLngrH" : "buttonVShtrH");
        }
        Assert.True(f.Controls["pictureBox4"].Visible);
        Assert.True(f.Controls["buttonClose"].Visible);
        Assert.Equal(3, Module1.trial);
        // Sorting makes the check ignore order: StSer must hold 1 twice and 2 twice.
        Assert.Equal(new[] { 1, 1, 2, 2 }, Enumerable.Range(0, 4).Select(i => Module1.StSer[i]).OrderBy(v => v));
        f.Close();
    }
}
