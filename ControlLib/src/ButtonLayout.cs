/*
 * Collects rectangles into one shared GraphicsPath, tagged with an integer id, building each
 * rectangle from two opposite corners given in any order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ControlLib
{
    public class ButtonLayout
    {
       private int cid;
        private GraphicsPath pathData = new GraphicsPath();

        public GraphicsPath PathData
        {
           
            get { return this.pathData; }
            set { this.pathData = value; }
        }
        public int CID
        {
            get { return this.cid; }
            set { this.cid = value; }
        }
        public void AddRectangle(int x1, int y1, int x2, int y2)
        {
           
           int x = 0;
           int y = 0;
           // Example: corners (10, 20) and (4, 5) give width 6 and height 15, and the third branch
           // below picks (4, 5) as the top-left corner.
           int width = Math.Abs(x2 - x1);
           int height = Math.Abs(y2 - y1);
           // Each branch takes the smaller x and the smaller y as the rectangle's origin.
           if ((x2 > x1 && y2 > y1))
           {
               x = x1;
               y = y1;
           }
           else if (x2 < x1  && y2 > y1)
           {
               x = x2;
               y = y1;
           }
           else if (x2 < x1 && y2 < y1)
           {
               x = x2;
               y = y2;
           }
           else if (x2 > x1 && y2 < y1)
           {
               x = x1;
               y = y2;
           }
            this.pathData.AddRectangle(new Rectangle(x, y, width, height));
        }
    }

}
