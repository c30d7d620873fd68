using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using MWLib;
using Xunit;

namespace Tests
{
	public class EditorTests
	{
		/// <summary>
		/// Starts the editor through its entry point, as the runtime does, with this process (which
		/// hosts the runtime) as its parent, and returns its window once it shows.
		/// </summary>
		internal static Form StartEditor(out Thread ui)
		{
			Assert.NotNull(RuntimeTests.Runtime);
			string[] args = { Process.GetCurrentProcess().Id.ToString() };
			ui = new Thread(() => typeof(MW3g.FormMain).Assembly.EntryPoint.Invoke(null, new object[] { args }));
			ui.SetApartmentState(ApartmentState.STA);
			// An editor a failing test leaves open must not keep the test run from ending.
			ui.IsBackground = true;
			ui.Start();
			DateTime end = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < end)
			{
				Form form = Application.OpenForms.OfType<MW3g.FormMain>().FirstOrDefault();
				if (form != null && (bool)form.Invoke(new Func<bool>(() => form.Visible)))
					return form;
				Thread.Sleep(100);
			}
			throw new TimeoutException("The editor did not show.");
		}

		internal static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void StartShowsTheRuntimesDeviceWithItsKeyRegionsAndStartsAgainAfterClosing()
		{
			for (int start = 0; start < 2; start++)
			{
				Thread ui;
				Form editor = StartEditor(out ui);
				string device = null, layer = null, app = null;
				int[] keys = null;
				bool macroListChecked = false;
				int rows = 0;
				editor.Invoke(new Action(() =>
				{
					try
					{
						device = ((DevItem)Find<ComboBoxEx>(editor, "comboBoxDevice").SelectedItem).Display;
						layer = ((Layer)Find<ComboBoxEx>(editor, "comboBoxLayer").SelectedItem).DisplayName;
						app = ((App)Find<ComboBoxEx>(editor, "comboBoxApp").SelectedItem).DisplayName;
						ImageMap im = Find<ImageMap>(editor, "IM");
						keys = im.Image == null ? null : im.DeviceLayout.Select(bl => bl.CID).ToArray();
						Find<TabControl>(editor, "tabControlDevice").SelectedIndex = 2;
						ToolStripMenuItem view = (ToolStripMenuItem)Find<MenuStrip>(editor, "menuStripTop").Items["viewToolStripMenuItem"];
						macroListChecked = ((ToolStripMenuItem)view.DropDownItems["MacroListViewToolStripMenuItem"]).Checked;
						rows = Find<DataGridView>(editor, "dgwList").Rows.Count;
					}
					finally
					{
						editor.Close();
					}
				}));
				Assert.True(ui.Join(10000));

				Assert.Equal("KP-12 (Open Mode) | ID: 1", device);
				Assert.Equal(Enumerable.Range(1001, 12).ToArray(), keys);
				Assert.Equal("Default", layer);
				Assert.Equal("All Applications", app);
				Assert.True(macroListChecked);
				Assert.Equal(12, rows);
			}
		}
	}
}
