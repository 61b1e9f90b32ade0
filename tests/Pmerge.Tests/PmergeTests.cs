/*
 * Tests Pmerge by writing blank PDFs into a fresh temp directory, merging them through Pmerge, and
 * reopening the output to check page widths and where each stamped string sits. Merge and Stamp
 * send every merge through CloseBox, so a message box that the merge opens is caught and closed
 * from a second thread instead of blocking the test. The page-stamp tests read the page content
 * stream and read each string's position from the Td operator before its Tj.
 */
extern alias PmergeLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;
using PageSizeConverter = PmergeLib::PdfSharp.PageSizeConverter;

// Message boxes are modal on the calling thread: no two tests may open one at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PmergeTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own Guid-named directory,
	/// and Dispose deletes it with everything in it.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "pmerge-" + Guid.NewGuid());

	public PmergeTests() => Directory.CreateDirectory(dir);

	public void Dispose() => Directory.Delete(dir, true);

	string MakePdf(string name, int pages, PageSize size)
	{
		string path = Path.Combine(dir, name);
		using (var doc = new PdfDocument())
		{
			for (int i = 0; i < pages; i++)
			{
				doc.AddPage().Size = size;
			}
			doc.Save(path);
		}
		return path;
	}

	// Merges the inputs into out.pdf; a message box that the merge opens fails the test with its text.
	string Merge(Action<Pmerge.Pmerge> set, params string[] inputs)
	{
		var pdf = new Pmerge.Pmerge();
		foreach (string input in inputs)
		{
			pdf.Add(input);
		}
		pdf.OutPutDoc = Path.Combine(dir, "out.pdf");
		set(pdf);
		// Text stays null when no box opened, and that null is the only outcome that passes the
		// assert.
		string error = CloseBox(pdf.Merge).Text;
		Assert.True(error == null, error);
		return pdf.OutPutDoc;
	}

	// The strings drawn on the first page of a one-page Letter merge, with the Td position of each.
	List<(string Text, double X, double Y)> Stamp(Action<Pmerge.Pmerge> set)
	{
		using (var doc = PdfReader.Open(Merge(set, MakePdf("in.pdf", 1, PageSize.Letter)), PdfDocumentOpenMode.Import))
		{
			return Strings(doc.Pages[0]);
		}
	}

	/// <summary>
	/// Keeps the operands of the latest Td as the current position and records each Tj string with
	/// it; a Tj before any Td is recorded at 0, 0.
	/// </summary>
	static List<(string Text, double X, double Y)> Strings(PdfPage page)
	{
		var drawn = new List<(string, double, double)>();
		double x = 0, y = 0;
		foreach (COperator op in ContentReader.ReadContent(page).OfType<COperator>())
		{
			if (op.OpCode.Name == "Td")
			{
				x = Number(op.Operands[0]);
				y = Number(op.Operands[1]);
			}
			else if (op.OpCode.Name == "Tj")
			{
				drawn.Add((((CString)op.Operands[0]).Value, x, y));
			}
		}
		return drawn;
	}

	/// <summary>
	/// A number operand may be written as either a real or an integer.
	/// </summary>
	static double Number(CObject value) => value is CReal real ? real.Value : ((CInteger)value).Value;

	// Runs show, closes the message box it opens from another thread, and returns the box's caption and text.
	static (string Caption, string Text) CloseBox(Action show)
	{
		string caption = null, text = null;
		bool shown = false;
		// Polls every 50 ms for a visible form with a handle. Invoke runs the read-and-close on
		// the form's own thread, where show is blocked in the modal loop. Form.Text is only the
		// caption, so the message is read from a non-public field by reflection.
		var closer = new Thread(() =>
		{
			while (!Volatile.Read(ref shown))
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
				if (box != null)
				{
					box.Invoke(new Action(() =>
					{
						caption = box.Text;
						text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
						box.Close();
					}));
					return;
				}
				Thread.Sleep(50);
			}
		});
		closer.Start();
		try
		{
			show();
		}
		finally
		{
			// Set in finally so the poller stops even when show opened no box or threw. Join makes
			// sure caption and text are final before they are returned.
			Volatile.Write(ref shown, true);
			closer.Join();
		}
		return (caption, text);
	}

	[Fact]
	public void MergeKeepsEveryPageInTheOrderOfAdd()
	{
		string output = Merge(p => { }, MakePdf("a.pdf", 2, PageSize.Letter), MakePdf("b.pdf", 3, PageSize.A4));

		using (var doc = PdfReader.Open(output, PdfDocumentOpenMode.Import))
		{
			// Letter pages are 612 points wide and A4 pages round to 595, so this gives the two
			// pages of a followed by the three pages of b.
			Assert.Equal(new[] { 612.0, 612, 595, 595, 595 }, doc.Pages.Cast<PdfPage>().Select(page => Math.Round(page.Width.Point)));
		}
	}

	[Fact]
	public void ListCountsIndexesFromOneAndClears()
	{
		var pdf = new Pmerge.Pmerge();
		pdf.Add("first.pdf");
		pdf.Add("second.pdf");
		pdf.OutPutDoc = "out.pdf";

		Assert.Equal(2, pdf.DocCount());
		Assert.Equal("first.pdf", pdf.PdfFiles(1));
		// PdfFiles counts from 1, so index 0 is out of range.
		Assert.Throws<ArgumentOutOfRangeException>(() => pdf.PdfFiles(0));
		pdf.Clear();
		Assert.Equal(0, pdf.DocCount());
		Assert.Equal("", pdf.OutPutDoc);
	}

	[Fact]
	public void FailedMergeShowsTheErrorAndWritesNothing()
	{
		var pdf = new Pmerge.Pmerge();
		pdf.Add(Path.Combine(dir, "missing.pdf"));
		pdf.OutPutDoc = Path.Combine(dir, "out.pdf");

		var box = CloseBox(pdf.Merge);

		Assert.Equal("PMerge", box.Caption);
		Assert.Contains(pdf.PdfFiles(1), box.Text);
		Assert.False(File.Exists(pdf.OutPutDoc));
	}

	[Fact]
	public void VersionShowsTheHelpBox()
	{
		var box = CloseBox(() => new Pmerge.Pmerge().Version());

		Assert.Equal("PMerge", box.Caption);
		Assert.StartsWith("Pmerge - Version 1.0", box.Text);
	}

	[Fact]
	public void PageSizeConverterGivesPointsWidthFirst()
	{
		XSize letter = PageSizeConverter.ToSize(PageSize.Letter);
		XSize ledger = PageSizeConverter.ToSize(PageSize.Ledger);

		Assert.Equal((612.0, 792.0), (letter.Width, letter.Height));
		Assert.True(ledger.Width > ledger.Height);
		// An undefined enum value has no size and throws.
		Assert.Throws<ArgumentException>(() => PageSizeConverter.ToSize((PageSize)9999));
	}

	[Fact]
	public void PageNumbersCountThePagesOfAllInputs()
	{
		string output = Merge(p => p.CreatePageNumbers = true, MakePdf("a.pdf", 2, PageSize.Letter), MakePdf("b.pdf", 1, PageSize.A4));

		using (var doc = PdfReader.Open(output, PdfDocumentOpenMode.Import))
		{
			// The count runs across all inputs: 2 + 1 gives "of 3" on every page.
			Assert.Equal(new[] { "Page 1 of 3", "Page 2 of 3", "Page 3 of 3" }, doc.Pages.Cast<PdfPage>().Select(page => Strings(page).Single().Text));
		}
	}

	[Fact]
	public void JustifyMarginAndLinesUpPlaceThePageNumber()
	{
		var center = Stamp(p => { p.CreatePageNumbers = true; p.Margin = 20; }).Single();
		// Centred text leaves equal gaps on both sides, so its width is 612 - 2X.
		double textWidth = 612 - 2 * center.X;
		double fontHeight = new XFont("Verdana", 8.0).Height;

		Assert.Equal(20, Stamp(p => { p.CreatePageNumbers = true; p.Margin = 20; p.Justify = "Left"; }).Single().X, 3);
		Assert.Equal(612 - 20, Stamp(p => { p.CreatePageNumbers = true; p.Margin = 20; p.Justify = "Right"; }).Single().X + textWidth, 3);
		// Lower-case "right" is not matched and falls back to centring.
		Assert.Equal(center.X, Stamp(p => { p.CreatePageNumbers = true; p.Margin = 20; p.Justify = "right"; }).Single().X, 3);
		// Margin only moves X. LinesUp 3 lifts Y by two font heights over the default.
		Assert.Equal(center.Y + 2 * fontHeight, Stamp(p => { p.CreatePageNumbers = true; p.LinesUp = 3; }).Single().Y, 3);
	}

	[Fact]
	public void CustomTextJoinsThePageNumberOnlyWhenJustifiedAlike()
	{
		// With matching justification, one string is drawn. Center and Right put the custom text
		// first, and Left puts it after the page number.
		foreach (var (justify, joined) in new[] { ("Center", "Draft: Page 1 of 1"), ("Right", "Draft: Page 1 of 1"), ("Left", "Page 1 of 1Draft: ") })
		{
			var drawn = Stamp(p => { p.CreatePageNumbers = true; p.CustomText = "Draft: "; p.Justify = justify; p.CustomTextJustify = justify; });
			Assert.Equal(joined, drawn.Single().Text);
		}

		// Different justifications give two strings: the page number in the right half (past 306),
		// and the custom text at the 20-point margin.
		var apart = Stamp(p => { p.CreatePageNumbers = true; p.CustomText = "Draft"; p.Margin = 20; p.Justify = "Right"; p.CustomTextJustify = "Left"; });
		Assert.Equal(2, apart.Count);
		Assert.True(apart.Single(s => s.Text == "Page 1 of 1").X > 306);
		Assert.Equal(20, apart.Single(s => s.Text == "Draft").X, 3);
	}

	[Fact]
	public void CustomTextAloneIsDrawnAgainstTheEdgeWhenItsJustificationIsUnknown()
	{
		// Without page numbers, an unknown justification puts the custom text at X 0, and the
		// margin is not applied.
		var drawn = Stamp(p => { p.CustomText = "Draft"; p.Margin = 20; p.CustomTextJustify = "middle"; }).Single();

		Assert.Equal(("Draft", 0.0), (drawn.Text, drawn.X));
	}
}
