/*
 * Builds an image brush from the PNG named after the board under images/background in the
 * program's folder, so "rog" loads images/background/rog.png.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameFirst_IV_4
{
    /// <summary>
    /// Window background by board name: images/background/name.png in the program folder.
    /// </summary>
    public class setBackground
    {
        public ImageBrush SetBackground(string name)
        {
            String dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            ImageBrush background = new ImageBrush();
            background.ImageSource = new BitmapImage(new Uri(dir + "/images/background/" + name + ".png", UriKind.RelativeOrAbsolute));
            return background;
        }
    }
}
