using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using MWLib;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Tests.EditorTestsFirst", "Tests")]

namespace Tests
{
	public class EditorTests
	{
		/// <summary>
		/// Starts the editor as the runtime does, with this process (which hosts the runtime) as its
		/// parent, and returns its window once it shows. The first start runs program.Main; mono
		/// frees the pipe Main hosts only when the process ends, so later starts build the window as
		/// Main does, on Main's channel to the runtime.
		/// </summary>
		internal static Form StartEditor(out Thread ui)
		{
			Assert.NotNull(RuntimeTests.Runtime);
			string[] args = { Process.GetCurrentProcess().Id.ToString() };
			ui = new Thread(() =>
			{
				if (MW3g.FormMain.MW3rProxy == null)
				{
					typeof(MW3g.FormMain).Assembly.EntryPoint.Invoke(null, new object[] { args });
					return;
				}
				MW3g.FormMain main = new MW3g.FormMain(args);
				foreach (string field in new[] { "main", "form1" })
					typeof(MW3g.FormMain).Assembly.GetType("MW3g.program").GetField(field).SetValue(null, main);
				Application.Run(main);
			});
			ui.SetApartmentState(ApartmentState.STA);
			// An editor a failing test leaves open must not keep the test run from ending.
			ui.IsBackground = true;
			ui.Start();
			DateTime end = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < end)
			{
				Form form = Application.OpenForms.OfType<MW3g.FormMain>().FirstOrDefault();
				if (Shown(form))
					return Detached(form);
				Thread.Sleep(100);
			}
			throw new TimeoutException("The editor did not show.");
		}

		/// <summary>
		/// True once the window of another thread shows and its handle is made on that thread
		/// (until then mono runs Invoke on the caller's).
		/// </summary>
		internal static bool Shown(Form form)
		{
			return form != null && form.InvokeRequired && (bool)form.Invoke(new Func<bool>(() => form.Visible));
		}

		/// <summary>
		/// The editors of the tests share the editor's static device list in one process (the
		/// real editor is one window per process); a closed one lets go of it, so the list's later
		/// changes do not reach its window.
		/// </summary>
		internal static Form Detached(Form form)
		{
			form.Invoke(new Action(() => form.FormClosed += (sender, e) => Find<ComboBoxEx>(form, "comboBoxDevice").DataSource = null));
			return form;
		}

		internal static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// The item of the editor's menu of that name, at any depth.
		/// </summary>
		internal static ToolStripMenuItem Item(Form editor, string name)
		{
			Func<ToolStripItemCollection, IEnumerable<ToolStripMenuItem>> all = null;
			all = items => items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(all(i.DropDownItems)));
			return all(Find<MenuStrip>(editor, "menuStripTop").Items).Single(i => i.Name == name);
		}

		/// <summary>
		/// Runs first (EditorTestsFirst), so its editor is the one program.Main starts. Calls in a
		/// row cross both pipes: the runtime's call to the editor runs on a thread of its own, as
		/// a call mono's pipe never answered would not end.
		/// </summary>
		[Fact]
		public void StartShowsTheRuntimesDeviceWithItsKeyRegionsAndBothPipesAnswer()
		{
			Thread ui;
			Form editor = StartEditor(out ui);
			string device = null, layer = null, app = null;
			int[] keys = null;
			bool macroListChecked = false;
			int rows = 0;
			bool? programming = null;
			try
			{
				editor.Invoke(new Action(() =>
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
				}));
				for (int i = 0; i < 30; i++)
					Assert.Contains("XKDevice|KP-12|1300|1|0|OpenMode| (Open Mode)", MW3g.FormMain.MW3rProxy.GetAllDeviceInfo());
				// Calls at once from several threads over both pipes, as the device's thread, the
				// application timer and the forms call, each on a thread of its own.
				Thread[] calls = Enumerable.Range(0, 20).Select(i => new Thread(() =>
				{
					if (i % 2 == 0)
						programming = MW3r.FormMain.MW3gProxy.isProgramming();
					else
						MW3g.FormMain.MW3rProxy.GetAllDeviceInfo();
				}) { IsBackground = true }).ToArray();
				foreach (Thread call in calls)
					call.Start();
				Assert.True(calls.All(call => call.Join(20000)));
			}
			finally
			{
				editor.Invoke(new Action(editor.Close));
				Assert.True(ui.Join(10000));
			}

			Assert.Equal("KP-12 (Open Mode) | ID: 1", device);
			Assert.Equal(Enumerable.Range(1001, 12).ToArray(), keys);
			Assert.Equal("Default", layer);
			Assert.Equal("All Applications", app);
			Assert.True(macroListChecked);
			Assert.Equal(12, rows);
			Assert.False(programming);
		}
	}

	/// <summary>
	/// Runs the editor's start test before the other test classes.
	/// </summary>
	public class EditorTestsFirst : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => !c.DisplayName.EndsWith("EditorTests"));
		}
	}
}
