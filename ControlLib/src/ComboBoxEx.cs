using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ControlLib
{
	/// <summary>
	/// A ComboBox that asks SelectedIndexChanging before a new selection is announced. While the
	/// handler runs, SelectedIndex already shows the index being chosen; setting Cancel puts the
	/// old index back and SelectedIndexChanged is not raised.
	/// </summary>
	public class ComboBoxEx : ComboBox
	{
		private int lastIndex = -1;
		private bool reverting;

		public event CancelEventHandler SelectedIndexChanging;

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			if (reverting)
				return;
			if (SelectedIndexChanging != null && SelectedIndex != lastIndex && lastIndex < Items.Count)
			{
				CancelEventArgs ce = new CancelEventArgs();
				SelectedIndexChanging(this, ce);
				if (ce.Cancel)
				{
					reverting = true;
					SelectedIndex = lastIndex;
					reverting = false;
					return;
				}
			}
			lastIndex = SelectedIndex;
			base.OnSelectedIndexChanged(e);
		}
	}
}
