using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class PipeTests
	{
		/// <summary>
		/// Calls in a row over both pipes, through the channels the programs make: the editor's to
		/// the runtime, and the runtime's to the editor also when the editor is started a second
		/// time in the process. The call to the editor runs on a thread of its own: a call that
		/// mono's pipe never answers would not end.
		/// </summary>
		[Fact]
		public void CallsInARowReachTheRuntimeAndTheEditorAlsoWhenStartedAgain()
		{
			for (int start = 0; start < 2; start++)
			{
				Thread ui;
				Form editor = EditorTests.StartEditor(out ui);
				try
				{
					for (int i = 0; i < 30; i++)
						Assert.Contains("XKDevice|KP-12|1300|1|0|OpenMode| (Open Mode)", MW3g.FormMain.MW3rProxy.GetAllDeviceInfo());
					bool? programming = null;
					Thread call = new Thread(() => programming = MW3r.FormMain.MW3gProxy.isProgramming());
					call.IsBackground = true;
					call.Start();
					Assert.True(call.Join(10000));
					Assert.False(programming);
				}
				finally
				{
					editor.Invoke(new Action(editor.Close));
					Assert.True(ui.Join(10000));
				}
			}
		}
	}
}
