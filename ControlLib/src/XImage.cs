/*
 * Pairs an image file's path with the Image loaded from that file at construction.
 */
using System.Drawing;

namespace ControlLib
{
    public class XImage
    {
        private string imagePath;
        private Image image;

        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; }
        }
        public Image Image
        {
            get { return image; }
            set { image = value; }
        }
        public XImage(string path)
        {
            this.ImagePath = path;
            // Loads the file immediately, so a missing or unreadable path throws from the
            // constructor.
            this.Image = Image.FromFile(path);

        }
    }
}
