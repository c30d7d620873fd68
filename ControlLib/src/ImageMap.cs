using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MWLib;

namespace ControlLib
{
	/// <summary>
	/// The device picture with its key regions. Each ButtonLayout in DeviceLayout is one key: its
	/// path is in the control's own client coordinates, so the owner scales the key rectangles to
	/// the size it gives the control. Mouse and drop events over a key are raised with that key's
	/// CID; over no key they are not raised.
	/// </summary>
	public class ImageMap : PictureBox
	{
		public delegate void RegionPaintDelegate(int cid, ref string controlType);
		public delegate void RegionClickDelegate(int cid, MouseEventArgs e);
		public delegate void RegionDoubleClickDelegate(int cid, MouseEventArgs e);
		public delegate void RegionMouseMoveDelegate(int cid, MouseEventArgs e);
		public delegate void RegionDragDropDelegate(int cid, DragEventArgs e);

		/// <summary>
		/// Raised for every key while the control paints. controlType comes in empty and the
		/// handler says how the key is drawn: it may hold "Macro" (the key is filled) and/or
		/// "Selected" (the key gets a thick outline), or "None" (nothing is drawn). Anything else
		/// draws the plain outline.
		/// </summary>
		public event RegionPaintDelegate RegionPaint;
		public event RegionClickDelegate RegionClick;
		public event RegionDoubleClickDelegate RegionDoubleClick;
		public event RegionMouseMoveDelegate RegionMouseMove;
		public event RegionDragDropDelegate RegionDragDrop;

		private List<ButtonLayout> deviceLayout = new List<ButtonLayout>();

		public List<ButtonLayout> DeviceLayout
		{
			get { return deviceLayout; }
		}

		/// <summary>
		/// True when the list holds at least one macro; a null list holds none.
		/// </summary>
		public static bool MacroExists(List<Macro> macros)
		{
			return macros != null && macros.Count > 0;
		}

		/// <summary>
		/// Returns the CID of the first key whose region holds the point, or -1 when none does.
		/// </summary>
		private int RegionAt(Point p)
		{
			foreach (ButtonLayout bl in deviceLayout)
			{
				if (bl.PathData.IsVisible(p))
					return bl.CID;
			}
			return -1;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			int cid = RegionAt(e.Location);
			if (cid != -1 && RegionClick != null)
				RegionClick(cid, e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			int cid = RegionAt(e.Location);
			if (cid != -1 && RegionDoubleClick != null)
				RegionDoubleClick(cid, e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int cid = RegionAt(e.Location);
			if (cid != -1 && RegionMouseMove != null)
				RegionMouseMove(cid, e);
		}

		/// <summary>
		/// A drop is accepted only over a key. DragEventArgs carry screen coordinates.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			if (RegionAt(PointToClient(new Point(e.X, e.Y))) != -1)
				e.Effect = e.AllowedEffect;
			else
				e.Effect = DragDropEffects.None;
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			int cid = RegionAt(PointToClient(new Point(e.X, e.Y)));
			if (cid != -1 && RegionDragDrop != null)
				RegionDragDrop(cid, e);
		}

		/// <summary>
		/// Draws the picture, then each key over it as RegionPaint says.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			foreach (ButtonLayout bl in deviceLayout)
			{
				string controlType = "";
				if (RegionPaint != null)
					RegionPaint(bl.CID, ref controlType);
				if (controlType == "None")
					continue;
				if (controlType.Contains("Macro"))
				{
					using (Brush b = new SolidBrush(Color.FromArgb(80, Color.DodgerBlue)))
						pe.Graphics.FillPath(b, bl.PathData);
				}
				if (controlType.Contains("Selected"))
				{
					using (Pen p = new Pen(Color.Red, 3))
						pe.Graphics.DrawPath(p, bl.PathData);
				}
				else
				{
					using (Pen p = new Pen(Color.DimGray, 1))
						pe.Graphics.DrawPath(p, bl.PathData);
				}
			}
		}
	}
}
