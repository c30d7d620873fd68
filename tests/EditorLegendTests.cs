/*
 * Drives the editor's legend menu jobs end to end on one shared editor window. Each test first
 * writes four legends straight into the editor's first legend table on the editor's thread. It
 * then clicks a menu item and answers the dialog that opens from a timer on that same thread,
 * because the click does not return while a modal dialog is open. Export, clear and import are
 * checked against the file's lines and the table. Print and preview render their pages into a
 * preview controller and look for each legend's background colour, and the labels tab is checked
 * by sampling pixels of the drawn key map.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The editor, started once for the legend tests and closed after them.
	/// </summary>
	public class LegendEditor : IDisposable
	{
		/// <summary>
		/// Created on the editor's own thread, so the tests touch it only through Invoke.
		/// </summary>
		internal Form Form;
		Thread ui;

		public LegendEditor()
		{
			// StartEditor returns once the window shows and hands back the thread running its
			// message loop, which Dispose joins.
			Form = EditorTests.StartEditor(out ui);
		}

		public void Dispose()
		{
			// Close has to run on the window's own thread; closing ends the message loop there, so
			// the join that follows can finish.
			Form.Invoke(new Action(Form.Close));
			ui.Join(10000);
		}
	}

	/// <summary>
	/// The legend jobs through the editor's Legends menu, its dialogs answered as a user would. The
	/// print tests need a printer queue (CUPS); the printing is redirected to a preview, so no job
	/// reaches it.
	/// </summary>
	public class EditorLegendTests : IClassFixture<LegendEditor>
	{
		// Keys 0-3 get a single, wide, tall and quad legend, each in its own background colour.
		static readonly Color[] Colors = { Color.Red, Color.Lime, Color.Blue, Color.Magenta };
		/// <summary>
		/// Written into keyname for keys 0-3; the export writes them back, e.g. key 2 as
		/// 2_KeyName=Standard Tall.
		/// </summary>
		static readonly string[] Sizes = { "Standard Single", "Standard Wide", "Standard Tall", "Standard Quad" };
		/// <summary>
		/// Width and height per key, row k for key k; the export test expects 3_KeyWidth=33 from
		/// row 3 and reads 33 and 32 back for key 3 after import.
		/// </summary>
		static readonly int[,] Mm = { { 14, 13 }, { 33, 13 }, { 14, 32 }, { 33, 32 } };

		readonly Form editor;
		readonly MW3g.FormMain fm;

		public EditorLegendTests(LegendEditor fixture)
		{
			editor = fixture.Form;
			// The fixture hands out a plain Form; the cast reaches the editor's legend table
			// panellabels.
			fm = (MW3g.FormMain)editor;
		}

		void SetLegends()
		{
			editor.Invoke(new Action(() =>
			{
				// The fixture editor is shared, so clearing first makes every test start from just
				// keys 0-3, whatever an earlier test left.
				Click("clearAllLegendsToolStripMenuItem");
				for (int k = 0; k < 4; k++)
				{
					// Only table 0 and the first text line of each key are filled.
					fm.panellabels[0].labelexisits[k] = true;
					fm.panellabels[0].lines[0, k] = "Key " + k;
					fm.panellabels[0].bkgcolor[k] = Colors[k];
					fm.panellabels[0].keyname[k] = Sizes[k];
					fm.panellabels[0].keywidth[k] = Mm[k, 0];
					fm.panellabels[0].keyheight[k] = Mm[k, 1];
				}
			}));
		}

		void Click(string item)
		{
			EditorTests.Item(editor, item).PerformClick();
		}

		/// <summary>
		/// Clicks the menu item on the editor's thread; a timer there hands the dialog that opens
		/// (the other form that matches) to answer, which closes it. A dialog not there after 30 s
		/// is closed and fails the test.
		/// </summary>
		void ClickAndAnswer(string item, Func<Form, bool> match, Action<Form> answer)
		{
			// Set inside the timer tick and read after Invoke returns. When the item opens a modal
			// dialog, the click returns only after that dialog closes, so the answer has run by
			// then.
			Exception failure = null;
			editor.Invoke(new Action(() =>
			{
				// A Windows Forms timer ticks on the thread that runs the message loop. That loop
				// keeps pumping inside the dialog's modal loop, which is how the answer runs while
				// the click is still blocked.
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				DateTime end = DateTime.Now.AddSeconds(30);
				timer.Tick += (s, e) =>
				{
					// Any visible form other than the editor counts; on a timeout or failure all
					// of them are closed, so the modal loop and the blocked click can end.
					Form[] others = Application.OpenForms.Cast<Form>().Where(f => f != editor && f.Visible).ToArray();
					Form dialog = others.FirstOrDefault(match);
					// Polls every 100 ms until a match appears or 30 s pass; e.g. a dialog first
					// seen on the third tick is answered about 300 ms after the click.
					if (dialog == null && DateTime.Now < end)
						return;
					timer.Stop();
					try
					{
						if (dialog == null)
							throw new TimeoutException("No dialog for " + item);
						answer(dialog);
					}
					catch (Exception ex)
					{
						failure = ex;
						foreach (Form f in others)
							f.Close();
					}
				};
				timer.Start();
				Click(item);
			}));
			// Rethrown on the test thread, so the assertion or timeout raised inside the answer
			// fails the test.
			if (failure != null)
				throw failure;
		}

		/// <summary>
		/// Types the path into the file dialog's name box and presses its button.
		/// </summary>
		void AnswerFile(string item, string title, string button, string path)
		{
			// The standard save and open dialogs are found by their exact title.
			ClickAndAnswer(item, f => f.Text == title, dialog =>
			{
				Control[] all = dialog.Controls.Cast<Control>().ToArray();
				// The exact-type and DropDown checks pick the editable file-name box out of the
				// dialog's combo boxes. Single throws unless exactly one matches, and
				// ClickAndAnswer turns that into a failure.
				all.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				all.OfType<Button>().Single(b => b.Text == button).PerformClick();
			});
		}

		/// <summary>
		/// The background colours of the legends on the pages, in the order of Colors.
		/// </summary>
		static bool[] ColoursOn(PreviewPageInfo[] pages)
		{
			return Colors.Select(c => pages.Any(p =>
			{
				Bitmap page = (Bitmap)p.Image;
				// Samples every second pixel each way, a quarter of the page, which still hits any
				// colour area at least two pixels wide; the first exact ARGB match ends the scan.
				for (int x = 0; x < page.Width; x += 2)
					for (int y = 0; y < page.Height; y += 2)
						if (page.GetPixel(x, y).ToArgb() == c.ToArgb())
							return true;
				return false;
			})).ToArray();
		}

		static PreviewPageInfo[] Render(PrintDocument doc)
		{
			// The controller draws each page into an image instead of sending it to a printer, and
			// GetPreviewPageInfo returns those images after Print.
			PreviewPrintController preview = new PreviewPrintController();
			doc.PrintController = preview;
			doc.Print();
			return preview.GetPreviewPageInfo();
		}

		[Fact]
		public void ExportWritesTheLegendFileClearEmptiesTheLegendsAndImportRestoresThem()
		{
			SetLegends();
			// A unique name keeps tests and runs from reading each other's file.
			string file = Path.Combine(Path.GetTempPath(), "legendtests-" + Guid.NewGuid().ToString("N") + ".lgd");
			AnswerFile("exportLegendsToolStripMenuItem", "Save As", "Save", file);
			string[] lines = File.ReadAllLines(file);
			Assert.Contains("0_Text1Text=Key 0", lines);
			Assert.Contains("1_BkgColor=0,0,255", lines);
			Assert.Contains("3_KeyWidth=33", lines);
			Assert.Contains("2_KeyName=Standard Tall", lines);
			// The prefix before the first underscore is the key index. Distinct keeps the
			// first-seen order, so key 0's lines must come first and key 3's last, with no line
			// for any other key.
			Assert.Equal(new[] { "0", "1", "2", "3" }, lines.Select(l => l.Substring(0, l.IndexOf('_'))).Distinct());

			editor.Invoke(new Action(() => Click("clearAllLegendsToolStripMenuItem")));
			// Clearing unmarks every legend, empties the text and puts key 3's width back to 14,
			// key 0's single width.
			Assert.DoesNotContain(true, fm.panellabels[0].labelexisits);
			Assert.Equal("", fm.panellabels[0].lines[0, 0]);
			Assert.Equal(14, fm.panellabels[0].keywidth[3]);

			AnswerFile("importLegendsToolStripMenuItem", "Open", "Open", file);
			// Only the four exported keys come back; key 4 stays unmarked.
			Assert.Equal(new[] { true, true, true, true, false }, fm.panellabels[0].labelexisits.Take(5));
			Assert.Equal("Key 2", fm.panellabels[0].lines[0, 2]);
			Assert.Equal(Color.Lime.ToArgb(), fm.panellabels[0].bkgcolor[1].ToArgb());
			Assert.Equal(new double[] { 33, 32 }, new[] { fm.panellabels[0].keywidth[3], fm.panellabels[0].keyheight[3] });
			// They are the script's legends now: its legend file holds them.
			string script = MWLib.MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true).ScriptPath;
			// The script's legend file must hold the exported lines, in the same order.
			Assert.Equal(lines, File.ReadAllLines(Path.Combine(Path.GetDirectoryName(script), "Legends_Script_1300_1.lgd")));
		}

		[Fact]
		public void ImportPassesOverTheLegendsOfKeysTheDeviceLacks()
		{
			SetLegends();
			string file = Path.Combine(Path.GetTempPath(), "legendtests-" + Guid.NewGuid().ToString("N") + ".lgd");
			// Key 1 gets a legend; key 20 is the one the import must pass over without failing.
			File.WriteAllText(file, "1_Text1Text=Hello\r\n20_Text1Text=Far\r\n");
			AnswerFile("importLegendsToolStripMenuItem", "Open", "Open", file);
			File.Delete(file);
			// The import replaces the legends SetLegends wrote rather than merging with them, so
			// keys 0 and 2 end up unmarked.
			Assert.Equal(new[] { false, true, false }, fm.panellabels[0].labelexisits.Take(3));
			Assert.Equal("Hello", fm.panellabels[0].lines[0, 1]);
		}

		[Theory]
		[InlineData("toolStripMenuItemPrintPreview", true, true, true, true)]
		[InlineData("singleprintWithPreviewToolStripMenuItem", true, false, false, false)]
		[InlineData("wideprintWithPreviewToolStripMenuItem", false, true, false, false)]
		[InlineData("tallprintWithPreviewToolStripMenuItem", false, false, true, false)]
		[InlineData("quadprintWithPreviewToolStripMenuItem", false, false, false, true)]
		public void PrintPreviewShowsTheLegendsOfTheLayout(string item, bool single, bool wide, bool tall, bool quad)
		{
			SetLegends();
			PreviewPageInfo[] pages = null;
			// The preview dialog is matched by type. The test renders its document into its own
			// controller, then closes the dialog, which ends the blocked click.
			ClickAndAnswer(item, f => f is PrintPreviewDialog, dialog =>
			{
				pages = Render(((PrintPreviewDialog)dialog).Document);
				dialog.Close();
			});
			// The all-legends item shows every colour, and each size item only its own; e.g. the
			// wide item yields false, true, false, false.
			Assert.Equal(new[] { single, wide, tall, quad }, ColoursOn(pages));
		}

		[Theory]
		[InlineData("toolStripMenuItemPrintLegends", true, true, true, true)]
		[InlineData("singleprintToolStripMenuItem", true, false, false, false)]
		[InlineData("wideprintToolStripMenuItem", false, true, false, false)]
		[InlineData("tallprintToolStripMenuItem", false, false, true, false)]
		[InlineData("quadprintToolStripMenuItem", false, false, false, true)]
		public void PrintPrintsTheLegendsOnThePrinterOfThePrintDialog(string item, bool single, bool wide, bool tall, bool quad)
		{
			SetLegends();
			// The editor's private print dialog is read by reflection so its document's controller
			// can be swapped while the dialog is open.
			PrintDialog printDialog = (PrintDialog)typeof(MW3g.FormMain).GetField("printDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fm);
			PreviewPrintController preview = new PreviewPrintController();
			string printer = null;
			ClickAndAnswer(item, f => f.Text == "Print", dialog =>
			{
				// The printer named in the dialog's first group box; after OK the document must
				// carry that printer.
				printer = dialog.Controls.OfType<GroupBox>().First().Controls.OfType<ComboBox>().Single().Text;
				// Swapped just before OK, after the editor has set up the document, so the pages
				// printed on OK land in this preview.
				printDialog.Document.PrintController = preview;
				dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
			});
			Assert.Equal(printer, printDialog.Document.PrinterSettings.PrinterName);
			Assert.Equal(new[] { single, wide, tall, quad }, ColoursOn(preview.GetPreviewPageInfo()));
		}

		[Fact]
		public void LabelsTabShowsTheLegendsOnTheKeys()
		{
			SetLegends();
			Color[] shown = null;
			editor.Invoke(new Action(() =>
			{
				// IMFull is the labels tab's key map; DrawToBitmap draws it offscreen, so the tab
				// need not be shown.
				ImageMap im = EditorTests.Find<ImageMap>(editor, "IMFull");
				using (Bitmap view = new Bitmap(im.Width, im.Height))
				{
					im.DrawToBitmap(view, new Rectangle(0, 0, im.Width, im.Height));
					// Keys 1001 (single legend), 1002 (wide) and 1005 (no legend), near their corner.
					shown = new[] { 1001, 1002, 1005 }.Select(cid =>
					{
						RectangleF r = im.DeviceLayout.Single(bl => bl.CID == cid).PathData.GetBounds();
						// Sampling 3 px inside each key's bounding box keeps the pixel off the
						// key's edge.
						return view.GetPixel((int)r.X + 3, (int)r.Y + 3);
					}).ToArray();
				}
			}));
			Assert.Equal(Color.Red.ToArgb(), shown[0].ToArgb());
			Assert.Equal(Color.Lime.ToArgb(), shown[1].ToArgb());
			// Key 1005 has no legend, so only inequality to red is checked.
			Assert.NotEqual(Color.Red.ToArgb(), shown[2].ToArgb());
		}
	}
}
