/*
 * Describes one printer form and loads the available forms from a per-printer file.
 * GetAvailableForms reads the printer's "nvUID" value, turns it into a file name ending in .nps,
 * and parses each line of that file into a Form. Any exception while reading or parsing ends the
 * loop silently, and the forms parsed before it are still returned.
 */
using System;
using NovaPDFUtils.NovaUtil;
using System.Windows;
using System.IO;
using System.Collections.ObjectModel;

namespace LayoutEditor
{
    public class Form
    {
        public bool Custom
        {
            get;
            set;
        }
        public bool Visible
        {
            get;
            set;
        }
        public int FormNo
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        public Size Dimension
        {
            get;
            set;
        }
        public Thickness Margins
        {
            get;
            set;
        }

        public static ObservableCollection<Form> GetAvailableForms (ILayoutEditorData layoutEditorData)
        {
            var forms = new ObservableCollection<Form> ();

            IntPtr hWinSpoolPrinter;

            PrinterUtils.OpenPrinter (layoutEditorData.GetPrinterName (), out hWinSpoolPrinter, IntPtr.Zero);
            uint printerResKeyType;
            // Fixed 100-byte buffer; bytes the call does not fill stay zero and are trimmed after
            // decoding.
            byte[] printerResKeyData = new byte[100];
            uint printerDataNeeded;
            PrinterUtils.GetPrinterData (hWinSpoolPrinter, "nvUID", out printerResKeyType, printerResKeyData, (uint) printerResKeyData.Length, out printerDataNeeded);
            PrinterUtils.ClosePrinter (hWinSpoolPrinter);

            // Decoded as UTF-16, so the buffer holds at most 50 characters.
            string uID = System.Text.Encoding.Unicode.GetString (printerResKeyData);
            uID = uID.TrimEnd ('\0');
            try
            {
                string completePath = string.Empty;
                // A local service adds the OEM ID folder to the path; otherwise only a backslash
                // is put between the files path and the file name.
                if (layoutEditorData.GetServiceLocation () == LocationType.LOCAL)
                    completePath = layoutEditorData.GetFilesPath () + layoutEditorData.GetOEMID () + "\\" + uID + ".nps";
                else
                    completePath = layoutEditorData.GetFilesPath () + "\\" + uID + ".nps";

                TextReader tr = new StreamReader (completePath);
                string line = tr.ReadLine ();
                while (line != null)
                {
                    // A line needs at least 11 fields; fewer cause an index exception, which is
                    // caught below and stops the reading.
                    string[] formProperties = line.Split (';');
                    Form formObj = new Form ();

                    bool boolValue;
                    // A field that is neither true nor false leaves boolValue false.
                    bool.TryParse (formProperties[0], out boolValue);
                    formObj.Custom = boolValue;

                    bool.TryParse (formProperties[1], out boolValue);
                    formObj.Visible = boolValue;

                    formObj.FormNo = Convert.ToInt32 (formProperties[2]);
                    formObj.Name = formProperties[3];
                    formObj.Description = formProperties[4];

                    formObj.Dimension = new Size (Convert.ToSingle (formProperties[5]), Convert.ToSingle (formProperties[6]));

                    // Thickness takes left, top, right, bottom, so the file stores left, right,
                    // top, bottom: fields 7 to 10 holding 10;11;12;13 give left 10, top 12, right
                    // 11, bottom 13.
                    formObj.Margins = new Thickness (Convert.ToSingle (formProperties[7]), Convert.ToSingle (formProperties[9]), Convert.ToSingle (formProperties[8]), Convert.ToSingle (formProperties[10]));

                    line = tr.ReadLine ();
                    forms.Add (formObj);
                }

                tr.Close ();
            }
            catch (Exception)
            {
            }
            return forms;
        }

    }
}
