/*
 * Merges a list of PDF files into one output file for a COM caller, with an optional footer line
 * of page numbers and custom text. The caller sets the option fields, queues input paths with Add,
 * sets OutPutDoc and calls Merge. Merge imports every page of each input in queue order into a new
 * document, stamps the footer if asked, and saves it. Failures surface as a message box, not an
 * exception. Clear empties the queue and output path but keeps the options.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Snippets.Font;
using static Microsoft.VisualBasic.Interaction;

namespace Pmerge
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Pmerge
	{
		/// <summary>
		/// Paths are merged in the order Add received them, and duplicates are kept, so a file
		/// added twice appears twice in the output.
		/// </summary>
		private List<string> DocList;

		public string OutPutDoc;

		public bool CreatePageNumbers;

		/// <summary>
		/// Multiplier for the footer position: the text box top sits at page height minus LinesUp
		/// font heights, so 1 places the box against the bottom edge and 2 places it one line
		/// higher.
		/// </summary>
		public int LinesUp;

		public string Justify;

		public int Margin;

		public string CustomText;

		/// <summary>
		/// Compared with "Center", "Left" and "Right" using a case-sensitive binary comparison; any
		/// other value leaves the custom text left-aligned with no margin.
		/// </summary>
		public object CustomTextJustify;

		// PDFsharp 6 resolves no font by itself: Windows draws from its fonts folder, elsewhere
		// the fallback's embedded fonts stand in for Verdana. Static, so out of the COM layout.
		static Pmerge()
		{
			GlobalFontSettings.UseWindowsFontsUnderWindows = true;
			GlobalFontSettings.FallbackFontResolver = new FailsafeFontResolver();
		}

		public Pmerge()
		{
			DocList = new List<string>();
			CreatePageNumbers = false;
			LinesUp = 1;
			Justify = "Center";
			Margin = 10;
			CustomText = "";
			CustomTextJustify = "Left";
		}

		public void Add(string strDoc)
		{
			DocList.Add(strDoc);
		}

		public void Merge()
		{
			MergePDFs(OutPutDoc, DocList);
		}

		public void Clear()
		{
			DocList.Clear();
			OutPutDoc = "";
		}

		public string PdfFiles(int ix)
		{
			// The index is 1-based: PdfFiles(1) returns the first queued path, and 0 or a value
			// above DocCount is out of range for the list.
			return DocList[ix - 1];
		}

		public int DocCount()
		{
			return DocList.Count;
		}

		private void MergePDFs(string targetPath, IList<string> pdfs)
		{
			try
			{
				using (PdfDocument targetDoc = new PdfDocument())
				{
					foreach (string current in pdfs)
					{
						// Import mode lets the pages be added to another document; each source is
						// disposed as soon as its pages are copied.
						using (PdfDocument pdfDoc = PdfReader.Open(current, PdfDocumentOpenMode.Import))
						{
							for (int i = 0; i < pdfDoc.PageCount; i++)
							{
								targetDoc.AddPage(pdfDoc.Pages[i]);
							}
						}
					}
					if (CreatePageNumbers || !string.IsNullOrEmpty(CustomText))
					{
						AddPageNumbs(targetDoc);
					}
					targetDoc.Save(targetPath);
				}
			}
			catch (Exception projectError)
			{
				// Setting the Visual Basic error state lets Err().Description report this
				// exception's message; the method then returns normally, so the COM caller gets no
				// exception.
				ProjectData.SetProjectError(projectError);
				MsgBox(Information.Err().Description, MsgBoxStyle.OkOnly, "PMerge");
				ProjectData.ClearProjectError();
			}
		}

		private void AddPageNumbs(PdfDocument pdfDoc)
		{
			XFont font = new XFont("Verdana", 8.0);
			XBrush brush = XBrushes.Black;
			string pageCount = pdfDoc.Pages.Count.ToString();
			for (int pageNum = 0; pageNum < pdfDoc.Pages.Count; pageNum++)
			{
				PdfPage page = pdfDoc.Pages[pageNum];
				XStringFormat mode = XStringFormats.Center;
				int marginleft = 0;
				switch (Justify)
				{
					case "Center":
						mode = XStringFormats.Center;
						break;
					case "Left":
						mode = XStringFormats.CenterLeft;
						marginleft = Margin;
						break;
					case "Right":
						mode = XStringFormats.CenterRight;
						// The box spans the full page width, so shifting it left by Margin makes
						// right-aligned text end Margin units from the right edge; Left shifts it
						// right instead.
						marginleft = -Margin;
						break;
				}
				XStringFormat customMode = XStringFormats.CenterLeft;
				int customMarginleft = 0;
				if (Operators.ConditionalCompareObjectEqual(CustomTextJustify, "Center", false))
				{
					customMode = XStringFormats.Center;
				}
				else if (Operators.ConditionalCompareObjectEqual(CustomTextJustify, "Left", false))
				{
					customMode = XStringFormats.CenterLeft;
					customMarginleft = Margin;
				}
				else if (Operators.ConditionalCompareObjectEqual(CustomTextJustify, "Right", false))
				{
					customMode = XStringFormats.CenterRight;
					customMarginleft = -Margin;
				}
				XRect rect = new XRect(marginleft, page.Height - (font.Height * LinesUp), page.Width, font.Height);
				XRect customRect = new XRect(customMarginleft, page.Height - (font.Height * LinesUp), page.Width, font.Height);
				// When both items are wanted with the same alignment, they are joined and drawn
				// once so they cannot overlap: for Center or Right the custom text leads, as
				// "Draft " + "Page 3 of 10", and for Left it follows.
				if (CreatePageNumbers && !string.IsNullOrEmpty(CustomText) && Operators.ConditionalCompareObjectEqual(Justify, CustomTextJustify, false))
				{
					string pageNumbString = "Page " + (pageNum + 1) + " of " + pageCount;
					if (Justify == "Center" || Justify == "Right")
					{
						pageNumbString = CustomText + pageNumbString;
					}
					else
					{
						pageNumbString += CustomText;
					}
					using (XGraphics gfx = XGraphics.FromPdfPage(page))
					{
						gfx.DrawString(pageNumbString, font, brush, customRect, mode);
					}
				}
				else
				{
					// Otherwise each item is drawn separately on the same footer line with its own
					// alignment, each through its own graphics object.
					if (CreatePageNumbers)
					{
						using (XGraphics gfx = XGraphics.FromPdfPage(page))
						{
							gfx.DrawString("Page " + (pageNum + 1) + " of " + pageCount, font, brush, rect, mode);
						}
					}
					if (!string.IsNullOrEmpty(CustomText))
					{
						using (XGraphics gfx = XGraphics.FromPdfPage(page))
						{
							gfx.DrawString(CustomText, font, brush, customRect, customMode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the process and OS bitness plus usage text in a message box and changes no state.
		/// </summary>
		public void Version()
		{
			string osbit = "";
			string prbit = "";
			if (Environment.Is64BitProcess)
			{
				prbit = "This is running as 64 bit process";
			}
			else
			{
				prbit = "This is running as 32 bit process";
			}
			if (Environment.Is64BitOperatingSystem)
			{
				osbit = "(Windows OS = 64 bits)";
			}
			else
			{
				osbit = "(Windows OS = 32 bits)";
			}
			MsgBox("Pmerge - Version 1.0 - compiled to .net 4.0" + Constants.vbCrLf + osbit + Constants.vbCrLf + prbit + Constants.vbCrLf + "Options:" + Constants.vbCrLf + "MyPdf.Add \"c:\\test4\\p1.pdf\" ->Add files to merge   " + Constants.vbCrLf + Constants.vbCrLf + "MyPdf.Clear                   ->Clear the existing list - start over" + Constants.vbCrLf + Constants.vbCrLf + "MyPdf.CreatePageNumbers = true ->(default if not set = false)" + Constants.vbCrLf + "                                 Add page numbers to the merge output" + Constants.vbCrLf + Constants.vbCrLf + "MyPdf.Justify = \"Center\"       ->(default Center)" + Constants.vbCrLf + "             \"Left\", \"Center\", \"Right\" (positon of page numbers)" + Constants.vbCrLf + Constants.vbCrLf + "MyPdf.LinesUp = 1                ->(default 1) Move page# up" + Constants.vbCrLf + "How many lines up to move page number location" + Constants.vbCrLf + Constants.vbCrLf + "MyPdf.Margin = 0                 ->(default 0) Page margin Space" + Constants.vbCrLf + "Margin space from left or right for page number" + Constants.vbCrLf + "             (value of 10 seems to work good - dont use for center)" + Constants.vbCrLf + Constants.vbCrLf + "MyPdf.OutPutDoc = \"c:\\test4\\Output.pdf\"  ->Output file" + Constants.vbCrLf + "full legal path name of output file is required", MsgBoxStyle.Information, "PMerge");
		}
	}
}
