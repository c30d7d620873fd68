using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MWLib;

namespace MW3g
{
    /// <summary>
    /// Menu, context menu, list and key handlers of the editor's later jobs, and the members they
    /// share.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Keys, key context menu and macro list

        private void IM_RegionClick(int cid, MouseEventArgs e)
        {
        }

        private void IM_RegionDragDrop(int cid, DragEventArgs e)
        {
        }

        private void IM_RegionMouseMove(int cid, MouseEventArgs e)
        {
        }

        private void IMFull_RegionDoubleClick(int cid, MouseEventArgs e)
        {
        }

        private void IMFull_RegionMouseMove(int cid, MouseEventArgs e)
        {
        }

        private void contextMenuStripIM_Opening(object sender, CancelEventArgs e)
        {
        }

        private void contextMenuStripIM_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
        }

        private void toolStripMenuItemCut_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemCopy_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemPaste_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemRestrict_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemUnrestrict_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemDelete_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemDelAll_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemDelSW_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemDelHW_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemDelLabels_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemApplyLK_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemRemoveLK_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemBlocker_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItemUnblocker_Click(object sender, EventArgs e)
        {
        }

        private void dgwList_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        private void dgwList_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        private void dgwList_CurrentCellChanged(object sender, EventArgs e)
        {
        }

        private void ClearMultikeyFromScript(ref XKDevice xkd, ushort cid)
        {
        }

        #endregion
    }
}
