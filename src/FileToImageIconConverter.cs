/*
 * Lazily turns a file path into a WPF image of the icon Windows associates with that file. The
 * first read of Icon extracts the icon through System.Drawing, converts its handle with WPF
 * interop and caches the result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameFirst_IV_4
{
    /// <summary>
    /// The icon Windows associates with a file, as a WPF image (null when there is none).
    /// </summary>
    public class FileToImageIconConverter
    {
        private string filePath;
        private ImageSource icon;

        public FileToImageIconConverter(string filePath)
        {
            this.filePath = filePath;
        }

        public ImageSource Icon
        {
            get
            {
                // A null cache means either "not yet tried" or "tried and failed", so a file that
                // is missing or unreadable is checked again on every read.
                if (icon == null && !String.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    try
                    {
                        using (System.Drawing.Icon fileIcon = System.Drawing.Icon.ExtractAssociatedIcon(filePath))
                        {
                            if (fileIcon != null)
                            {
                                icon = Imaging.CreateBitmapSourceFromHIcon(fileIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            }
                        }
                    }
                    catch (Exception)
                    {
                        icon = null;
                    }
                }
                return icon;
            }
        }
    }
}
