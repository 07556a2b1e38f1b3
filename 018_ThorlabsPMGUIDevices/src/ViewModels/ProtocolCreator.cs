/*
 * Draws a one-page user calibration protocol as a PDF from a Powermeter.UserCalibration. Text rows
 * for the user, the date, the software version, the power meter and the sensor are drawn directly
 * with PdfSharpCore. A MigraDocCore table of per-wavelength correction data is then laid out and
 * rendered onto the same page. The result is saved to pathToSave, or to a file chosen in a save
 * dialog when that path is null or empty. Any exception is caught and written to the logger, so
 * callers get no error back.
 */
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    public class ProtocolCreator
    {

        /// <summary>
        /// calData must supply ActualUserCalibration, PowerMeter with its Sensor, and both date
        /// strings. A missing part throws inside the try block and only produces a log entry.
        /// </summary>
        public static void ExportDataAsPDF(Powermeter.UserCalibration calData, string pathToSave, IMessenger logger)
        {
            try
            {
                PdfDocument document = new PdfDocument();
                // Create an empty page
                PdfPage page = document.AddPage();

                // Everything is drawn through this one XGraphics and only one page is ever added,
                // so a long correction table is not continued on a second page.
                XGraphics xGraphics = XGraphics.FromPdfPage(page);

                // Calibration Title
                XFont fontTitle = new XFont("Arial", 24, XFontStyle.Underline);
                // Positions are in points measured from the page's top-left corner, so the title
                // starts 85 pt down.
                xGraphics.DrawString("User Calibration Protocol", fontTitle, XBrushes.Black, new XRect(40, 85, 200, 50), XStringFormats.TopLeft);

                // xDelay is the vertical position of the next text row: each row adds 25 and each
                // section break adds 35. This places rows at 145, 170, 195, then 230 for the Power
                // meter heading and 255 to 330 for its rows, then 365 for Sensor and 390 to 465
                // for its rows.
                double xDelay = 145;

                // Generic Information
                XFont fontNormal = new XFont("Arial", 12, XFontStyle.Regular);
                xGraphics.DrawString("User", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                // Labels sit at x=40 and values at x=185 on the same row.
                xGraphics.DrawString(calData.ActualUserCalibration.Author, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Date", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.ActualUserCalibration.Date, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                // This fallback is drawn if the version lookup below throws, for example when the
                // executable is not in the entry assembly's folder. The empty catch keeps that
                // failure from aborting the whole export.
                string OPMVersion = "2.1.0";
                try
                {
                    OPMVersion = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                }
                catch
                {

                }
                xGraphics.DrawString("Calibration Software", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString("Optical Parameter Monitor " + OPMVersion, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 35;
                // Power Meter Information
                XFont fontUnderline = new XFont("Arial", 12, XFontStyle.Underline);
                xGraphics.DrawString("Power meter", fontUnderline, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Type", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowerMeter.Name, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Serial number", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowerMeter.SerialNumber, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Calibration Date", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowermeterDate, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Firmware Revision", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowerMeter.Firmware, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                // Sensor Information
                xDelay += 35;
                xGraphics.DrawString("Sensor", fontUnderline, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Type", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowerMeter.Sensor.Name, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Serial number", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowerMeter.Sensor.SerialNumber, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Date of factory calibration", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.SensorDate, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                xDelay += 25;
                xGraphics.DrawString("Wavelength Range", fontNormal, XBrushes.Black, new XRect(40, xDelay, 100, 50), XStringFormats.TopLeft);
                xGraphics.DrawString(calData.PowerMeter.Sensor.WavelengthRange, fontNormal, XBrushes.Black, new XRect(185, xDelay, 100, 50), XStringFormats.TopLeft);

                // The value reached here (490) is not read again, because the table is placed by
                // the absolute offsets passed to RenderObject.
                xDelay += 25;

                // This separate document only gives the table a section to be laid out in. It is
                // not saved; the renderer draws its table onto xGraphics.
                MigraDocCore.DocumentObjectModel.Document newDocum = new MigraDocCore.DocumentObjectModel.Document();
                newDocum.AddSection();

                MigraDocCore.DocumentObjectModel.Tables.Table table = new MigraDocCore.DocumentObjectModel.Tables.Table();
                table.Borders.Width = 0.75;

                // Four 4 cm columns, with every cell's text centered.
                table.AddColumn(MigraDocCore.DocumentObjectModel.Unit.FromCentimeter(4)).Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
                table.AddColumn(MigraDocCore.DocumentObjectModel.Unit.FromCentimeter(4)).Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
                table.AddColumn(MigraDocCore.DocumentObjectModel.Unit.FromCentimeter(4)).Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;
                table.AddColumn(MigraDocCore.DocumentObjectModel.Unit.FromCentimeter(4)).Format.Alignment = MigraDocCore.DocumentObjectModel.ParagraphAlignment.Center;

                MigraDocCore.DocumentObjectModel.Tables.Row row;
                row = table.AddRow();
                row.Height = 16;
                row.Cells[0].AddParagraph("Wavelength");
                row.Cells[1].AddParagraph("Power Reference");
                row.Cells[2].AddParagraph("Measured Power");
                row.Cells[3].AddParagraph("Correction Factor");

                // Adds one row per correction entry, so an empty list leaves only the header.
                // Item1 (the wavelength) and Item2 (the factor) are formatted with the current
                // culture: 532 becomes "532.0 nm" and 1.0234 becomes "1.02". Item3 and Item4 are
                // inserted as given.
                for (int i = 0; i < calData.ActualUserCalibration.WavelenghtCorrFcts.Count; i++)
                {
                    row = table.AddRow();
                    row.Height = 16;
                    row.Cells[0].AddParagraph(calData.ActualUserCalibration.WavelenghtCorrFcts[i].Item1.ToString("F1") + " nm");
                    row.Cells[1].AddParagraph(calData.ActualUserCalibration.WavelenghtCorrFcts[i].Item3);
                    row.Cells[2].AddParagraph(calData.ActualUserCalibration.WavelenghtCorrFcts[i].Item4);
                    row.Cells[3].AddParagraph(calData.ActualUserCalibration.WavelenghtCorrFcts[i].Item2.ToString("F2"));
                }

                newDocum.LastSection.Add(table);

                MigraDocCore.Rendering.DocumentRenderer docRenderer = new MigraDocCore.Rendering.DocumentRenderer(newDocum);
                // PrepareDocument must run before RenderObject so that the document holding the
                // table has been formatted.
                docRenderer.PrepareDocument();
                // Places the table's top-left corner 1.2 cm from the left edge and 17.5 cm (about
                // 496 pt) from the top, just below the last text row at 465 pt.
                docRenderer.RenderObject(xGraphics, XUnit.FromCentimeter(1.2), XUnit.FromCentimeter(17.5), "12cm", table);

                // Sign calibration
                xGraphics.DrawString("Calibrated by", fontNormal, XBrushes.Black, new XRect(40, 685, 200, 50), XStringFormats.TopLeft);
                // The signature block is at fixed y=685 whatever the table's length. Starting from
                // 496 pt with rows of at least 16 pt, about eleven rows, header included, fit
                // above it.
                xGraphics.DrawString("_________________", fontNormal, XBrushes.Black, new XRect(120, 685, 200, 50), XStringFormats.TopLeft);

                // The author's name is drawn 3 pt higher than the underline at 685 so that it sits
                // on the line.
                xGraphics.DrawString(calData.ActualUserCalibration.Author, fontNormal, XBrushes.Black, new XRect(360, 682, 200, 50), XStringFormats.TopLeft);
                xGraphics.DrawString("_________________", fontNormal, XBrushes.Black, new XRect(350, 685, 200, 50), XStringFormats.TopLeft);

                var output_format = "yyyy-MM-dd";
                // Uses the local date as year-month-day, so two exports of the same devices on one
                // day get the same suggested name.
                string dateString = DateTime.Now.ToString(output_format);
                // For example, a meter named M with serial 11 and a sensor named S with serial 22
                // give "M_11_S_22_" followed by the date and ".pdf".
                string fileName = calData.PowerMeter.Name + "_" + calData.PowerMeter.SerialNumber + "_" + calData.PowerMeter.Sensor.Name + "_" + calData.PowerMeter.Sensor.SerialNumber + "_" + dateString + ".pdf";

                // fileName is only the dialog's suggestion. If the dialog is cancelled, nothing is
                // saved and nothing is logged.
                if (string.IsNullOrEmpty(pathToSave))
                {
                    // Configure save file dialog box
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "PDF files (*.pdf)|*.pdf";
                    dlg.FileName = fileName;
                    // Personal is the user's Documents folder.
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    // Show save file dialog box
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        // Save to document
                        document.Save(dlg.FileName);
                    }
                }
                else
                {
                    // pathToSave is passed to Save as the complete file path, not as a folder.
                    document.Save(pathToSave);
                }
            }
            catch (Exception E)
            {
                // The full exception text, including its stack trace, is logged. Nothing is
                // rethrown and the partly built document is dropped.
                logger.SaveOnLogfile("Error on saving protocol " + E.ToString());
            }
        }
    }
}
