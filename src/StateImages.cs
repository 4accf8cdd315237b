/*
 * Holds two static arrays of solid 8×8 bitmaps, four in RowState and two in Overlay, made once
 * when the class is initialized and shared by every reader.
 */
namespace Quaretix.InShop.Designer.Images
{
    using System.Drawing;

    public static class StateImages
    {
        public static readonly Image[] RowState = { Square(Color.LimeGreen), Square(Color.Orange), Square(Color.Red), Square(Color.Gold) };

        public static readonly Image[] Overlay = { Square(Color.RoyalBlue), Square(Color.Gray) };

        private static Image Square(Color color)
        {
            Bitmap bitmap = new Bitmap(8, 8);
            using (Graphics graphics = Graphics.FromImage(bitmap)) graphics.Clear(color);
            return bitmap;
        }
    }
}
