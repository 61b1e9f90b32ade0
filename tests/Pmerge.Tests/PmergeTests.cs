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
using PdfSharp.Pdf.IO;
using Xunit;
using PageSizeConverter = PmergeLib::PdfSharp.PageSizeConverter;

// Message boxes are modal on the calling thread: no two tests may open one at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PmergeTests : IDisposable
{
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
		string error = CloseBox(pdf.Merge).Text;
		Assert.True(error == null, error);
		return pdf.OutPutDoc;
	}

	// Runs show, closes the message box it opens from another thread, and returns the box's caption and text.
	static (string Caption, string Text) CloseBox(Action show)
	{
		string caption = null, text = null;
		bool shown = false;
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
		show();
		Volatile.Write(ref shown, true);
		closer.Join();
		return (caption, text);
	}

	[Fact]
	public void MergeKeepsEveryPageInTheOrderOfAdd()
	{
		string output = Merge(p => { }, MakePdf("a.pdf", 2, PageSize.Letter), MakePdf("b.pdf", 3, PageSize.A4));

		using (var doc = PdfReader.Open(output, PdfDocumentOpenMode.Import))
		{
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
		Assert.Throws<ArgumentException>(() => PageSizeConverter.ToSize((PageSize)9999));
	}
}
