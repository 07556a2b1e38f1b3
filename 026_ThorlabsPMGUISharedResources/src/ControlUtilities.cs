/*
 * Helpers for turning a WPF element into output. IsFileLocked tests whether a file can be opened
 * exclusively. PrintAsDocument renders the element into a one-page temporary XPS document and
 * previews it in a modal MetroWindow that hosts MyDocumentViewer, whose print command sends that
 * document to the default print queue. SaveControlAsImage renders the element and writes it as
 * JPEG, PNG or BMP through a save dialog, calling IsFileLocked before overwriting an existing
 * file. Both rendering paths draw the element's descendant bounds into a RenderTargetBitmap at 200
 * dpi.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace Thorlabs.PMGUI.SharedResources
{
    public static class ControlUtilities
    {
        /// <summary>
        /// Returns if the file is currently locked by another process
        /// </summary>
        /// <param name="file">The file in question</param>
        /// <returns><see langword="true"/> if the file locked, Otherwise <see langword="false"/></returns>
        public static bool IsFileLocked(FileInfo file)
        {
            // Declared outside the try so the finally block can close it when Open succeeds.
            FileStream stream = null;

            try
            {
                // FileShare.None asks for exclusive access, so the open fails with IOException
                // whenever another handle is open; success means nothing else holds the file.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //The file is unavailable because it is:
                //- Still being written to
                //- Being processed by another thread
                //- Does not exist (has already been processed)
                return true;
            }
            catch(UnauthorizedAccessException)
            {
                // check if system denies to call the file from windows.
                return true;
            }
            finally
            {
                // Releases the exclusive handle at once so the caller can open the file right
                // after this check.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }


        /// <summary>
        /// Builds one fixed page holding the caption, the rendered element and a timestamp, then
        /// shows it in a modal preview. The temporary XPS file is deleted once the preview closes.
        /// </summary>
        public static void PrintAsDocument(FrameworkElement visual, string description, Window parent)
        {
            MyDocumentViewer dv = new MyDocumentViewer();
            dv.ContextMenu = null;
            dv.Style = dv.FindResource("CustomDocumentViewer") as Style;
            // Orientation follows the element's shape. For example, 800x600 gives landscape, while
            // 600x800 or a square element gives portrait.
            if (visual.ActualWidth > visual.ActualHeight)
            {
                dv.IsLandScape = true;
            }
            else
            {
                dv.IsLandScape = false;
            }
            //Prepare some paths
            String packagePath = Path.GetTempPath();

            //Generate a road for the XPSDocument file
            packagePath = Path.Combine(packagePath, Guid.NewGuid().ToString() + ".xps");
            //Create a XPSDocument object (Use ReadWrite mode)
            var xpsDoc = new XpsDocument(packagePath, FileAccess.ReadWrite);
            //Create XpsDocumentWriter object
            var docWriter = xpsDoc.AddFixedDocumentSequence();
            var docWriter1 = docWriter.AddFixedDocument();

            #region page 2
            // The page's XmlWriter takes raw FixedPage markup, so every element opened here must
            // be closed in reverse order before Commit.
            var pageWriter2 = docWriter1.AddFixedPage(); ;
            var xmlw2 = pageWriter2.XmlWriter;

            //Start of FixedPage      
            xmlw2.WriteStartElement("FixedPage");
            //page size
            if (visual.ActualWidth > visual.ActualHeight)
            {
                // Only landscape pages get an explicit Width and Height; portrait pages leave both
                // unset.
                xmlw2.WriteAttributeString("Width", "27.94cm");
                xmlw2.WriteAttributeString("Height", "21.59cm");
            }
            //Define namespace               
            xmlw2.WriteAttributeString("xmlns", "http://schemas.microsoft.com/xps/2005/06");
            xmlw2.WriteStartElement("StackPanel");
            xmlw2.WriteAttributeString("Margin", "40");
            xmlw2.WriteStartElement("TextBlock");
            xmlw2.WriteString(description);
            xmlw2.WriteEndElement();

            // Descendant bounds include everything the element's children draw, so they can differ
            // from ActualWidth and ActualHeight.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);
            //settings
            double dpi = 96;
            // The scale is 200/96, about 2.083. A 480x360 element becomes a 1000x750 pixel bitmap
            // tagged 200 dpi, so its physical size stays the same while the pixel density rises.
            double scale = 200.0 / dpi; // value 200 indicates desired dpi
            var renderSource = new RenderTargetBitmap((int)(bounds.Width * scale), (int)(bounds.Height * scale),
                scale * dpi, scale * dpi, PixelFormats.Pbgra32);
            renderSource.Render(visual);

            PngBitmapEncoder p = new PngBitmapEncoder();
            p.Frames.Add(BitmapFrame.Create(renderSource));
            // The bitmap goes through a PNG file under a tmpprinter folder in the temp path, with
            // a GUID name so repeated prints never collide. BitmapImage then loads it from that
            // path.
            string tempfolder = Path.GetTempPath() + "\\tmpprinter\\";
            if (!Directory.Exists(tempfolder))
            {
                Directory.CreateDirectory(tempfolder);
            }
            tempfolder = System.IO.Path.Combine(tempfolder, Guid.NewGuid().ToString() + ".png");

            // The stream is closed before BitmapImage reads the file, so the encoded PNG is fully
            // written by then.
            FileStream fs = System.IO.File.Create(tempfolder);
            p.Save(fs);
            fs.Close();
            BitmapImage bi = new BitmapImage();
            // BitmapImage.UriSource must be in a BeginInit/EndInit block.
            bi.BeginInit();
            bi.UriSource = new Uri(tempfolder, UriKind.RelativeOrAbsolute);
            bi.EndInit();
            // Write visual
            Image img = new Image();
            // Sets the display box for the image: 900x700 for landscape, 700x700 otherwise.
            // Image's default Uniform stretch fits the bitmap inside without distortion.
            if (visual.ActualWidth > visual.ActualHeight)
            {
                img.Width = 900;
                img.Height = 700;
            }
            else
            {
                img.Width = 700;
                img.Height = 700;
            }
            img.Source = bi;
            // XamlWriter serializes the Image, including its source, straight into the page markup
            // after the caption TextBlock.
            XamlWriter.Save(img, xmlw2);
            //打印时间
            xmlw2.WriteStartElement("TextBlock");
            xmlw2.WriteAttributeString("HorizontalAlignment", "Right");
            // The timestamp is written as right-aligned text below the image.
            string str = string.Format("{0:yyyy-MM-dd hh:mm:ss}", DateTime.Now);
            xmlw2.WriteString(str);
            xmlw2.WriteEndElement();
            //  End of FixedPage
            xmlw2.WriteEndElement();
            // Closes the FixedPage element. The StackPanel was closed just before it, so all open
            // elements are closed before the page is committed.
            xmlw2.WriteEndElement();
            #endregion
            // Commits run from the innermost part outward: page, then document, then sequence.
            pageWriter2.Commit();
            docWriter1.Commit();
            docWriter.Commit();
            // The viewer takes the sequence before the package is closed.
            dv.Document = xpsDoc.GetFixedDocumentSequence();
            xpsDoc.Close();

            // Hides the find toolbar. The CustomDocumentViewer template must contain a
            // PART_FindToolBarHost ContentControl, or cc is null here.
            ContentControl cc = dv.Template.FindName("PART_FindToolBarHost", dv) as ContentControl;
            cc.Visibility = Visibility.Hidden;
            // ShowDialog blocks until the preview closes, so the focus return and the deletion
            // below wait for the user.
            new MetroWindow
            {
                ShowInTaskbar = false,
                Width = 760,
                Height = 540,
                Content = dv,
                BorderBrush = new SolidColorBrush(Colors.Gray),
                BorderThickness = new Thickness(2),
                ShowMinButton = false,
                Title = "Print " + description,
                Owner = parent,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
            parent.Focus();

            //Delete a temp file
            try
            {
                // A failed deletion is only traced and does not stop the method.
                File.Delete(packagePath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error deleting temp file : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the folder to offer next time. After a save this is the directory of the chosen
        /// file; otherwise it is the given or defaulted folder.
        /// </summary>
        public static string SaveControlAsImage(UIElement control, string folderPath)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(control);

            //settings
            double dpi = 96;
            double scale = 200.0 / dpi; // value 200 indicates desired dpi

            //override the size if it is bigger than control's width
            double width = bounds.Width, height = bounds.Height;
            Window mainWindow = Window.GetWindow(control);
            if (mainWindow != null)
            {
                // Clamps the capture to the window size. For example, bounds of 2000x900 in a
                // 1280x1024 window give 1280x900, which becomes about 2666x1875 pixels.
                width = bounds.Width > mainWindow.ActualWidth ? mainWindow.ActualWidth : bounds.Width;
                height = bounds.Height > mainWindow.ActualHeight ? mainWindow.ActualHeight : bounds.Height;
            }

            int actualWidth = (int)(width * scale);
            int actualHeight = (int)(height * scale);

            // Rendering starts at the element's origin, so a clamped size crops the right and
            // bottom edges.
            var renderTarget = new RenderTargetBitmap(actualWidth, actualHeight, scale * dpi, scale * dpi, PixelFormats.Pbgra32);
            renderTarget.Render(control);

            //file type filter
            SaveFileDialog fileDlg = new SaveFileDialog();
            fileDlg.Filter = "Jpeg files (*.jpg)|*.jpg|Png files (*.png)|*.png|Bmp files (*.bmp)|*.bmp";
            fileDlg.FileName = "image";

            // An empty or null folder falls back to a subfolder of the user's Documents folder.
            if (String.IsNullOrEmpty(folderPath))
            {
                folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                folderPath += @"\Thorlabs\Optical Parameter Monitor";
            }

            if (!Directory.Exists(folderPath))
            {
                // Cancel returns without saving; OK creates the folder and goes on to the dialog.
                if (MessageBox.Show(Application.Current.MainWindow, string.Format(LocalizationProvider.GetLocalizedValue("FolderDoesntExist"), folderPath), LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                {
                    return folderPath;
                }
                else
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            fileDlg.InitialDirectory = folderPath;

            if (fileDlg.ShowDialog() == true)
            {

                //check write write of the file
                if (File.Exists(fileDlg.FileName) && IsFileLocked(new FileInfo(fileDlg.FileName)))
                {
                    MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue("CantWriteFile"), LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK);
                    return folderPath;
                }

                using (Stream fileStream = fileDlg.OpenFile())
                {
                    folderPath = Path.GetDirectoryName(fileDlg.FileName);
                    // The encoder is chosen from the extension at the end of the chosen file name.
                    if (fileDlg.SafeFileName.EndsWith(".jpg"))
                    {
                        JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                        jpegEncoder.QualityLevel = 100;
                        // JPEG and BMP get a source passed through ReplaceTransparency with white,
                        // while the PNG branch keeps the Pbgra32 alpha.
                        var replacedSource = renderTarget.ReplaceTransparency(Colors.White);
                        jpegEncoder.Frames.Add(BitmapFrame.Create(replacedSource));
                        jpegEncoder.Save(fileStream);

                    }
                    else if (fileDlg.SafeFileName.EndsWith(".png"))
                    {
                        PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                        pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

                        pngEncoder.Save(fileStream);
                    }
                    else if (fileDlg.SafeFileName.EndsWith(".bmp"))
                    {
                        BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
                        var replacedSource = renderTarget.ReplaceTransparency(Colors.White);
                        bmpEncoder.Frames.Add(BitmapFrame.Create(replacedSource));

                        bmpEncoder.Save(fileStream);
                    }
                }
            }
            return folderPath;
        }

        /// <summary>
        /// Inherit DocumentViewer to slightly change funcition
        /// </summary>
        public class MyDocumentViewer : DocumentViewer
        {
            /// <summary>
            /// PrintAsDocument sets this before the preview opens, and OnPrintCommand reads it to
            /// choose the orientation.
            /// </summary>
            public bool IsLandScape;

            /// <summary>
            /// Replaces the default print command. The dialog opens on the default queue with the
            /// orientation already set, and the user's choices are then used for the output.
            /// </summary>
            protected override void OnPrintCommand()
            {
                try
                {
                    PrintDialog dlg = new PrintDialog();
                    dlg.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
                    dlg.PrintTicket = dlg.PrintQueue.DefaultPrintTicket;

                    var documentSequence = this.Document as FixedDocumentSequence;

                    //Set the print settings to be landscape
                    if (IsLandScape)
                    {
                        dlg.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                    }
                    else
                    {
                        dlg.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
                    }

                    if (dlg.ShowDialog() == true)
                    {
                        // The ticket chosen in the dialog is attached to the sequence and also
                        // passed to WriteAsync, so both carry the same settings.
                        documentSequence.PrintTicket = dlg.PrintTicket;
                        XpsDocumentWriter docWriter = PrintQueue.CreateXpsDocumentWriter(dlg.PrintQueue);
                        // WriteAsync returns at once and the document is sent to the chosen queue
                        // in the background.
                        docWriter.WriteAsync(documentSequence, dlg.PrintTicket);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
