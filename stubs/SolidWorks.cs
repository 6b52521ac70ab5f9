// Stand-in for the SolidWorks API: SolidWorks is a CAD system that does not run here, so this
// file holds only the types and members that src/Program.cs uses, working on plain text files.
// A document is its file's text; a drawing's non-empty lines are its sheet names. A PDF written
// by it lists the exported sheet names, one a line. A file opens only as its own type: a .SLDDRW
// as a drawing, a .SLDASM as an assembly, any other (a part or an import file) as a part. On
// Windows with SolidWorks, build against its own interop assemblies instead of this file.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        bool Visible { get; set; }
        ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings);
        void SetUserPreferenceIntegerValue(int userPreference, int value);
        object GetExportFileData(int fileType);
        void QuitDoc(string name);
        void ExitApp();
    }

    [ProgId("SldWorks.Application")]
    public class SldWorks : ISldWorks
    {
        private bool exited;

        public bool Visible { get; set; }

        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            if (exited)
            {
                throw new COMException("The application has exited.");
            }
            string extension = Path.GetExtension(fileName).ToUpperInvariant();
            var fileType = extension == ".SLDDRW" ? swDocumentTypes_e.swDocDRAWING
                : extension == ".SLDASM" ? swDocumentTypes_e.swDocASSEMBLY : swDocumentTypes_e.swDocPART;
            if (!File.Exists(fileName) || type != (int)fileType)
            {
                errors = 1;
                return null;
            }
            string text = File.ReadAllText(fileName);
            return type == (int)swDocumentTypes_e.swDocDRAWING ? new DrawingDoc(text) : new ModelDoc2(text);
        }

        public void SetUserPreferenceIntegerValue(int userPreference, int value)
        {
        }

        public object GetExportFileData(int fileType)
        {
            return new ExportPdfData();
        }

        public void QuitDoc(string name)
        {
        }

        public void ExitApp()
        {
            exited = true;
        }
    }

    public class ModelDoc2
    {
        private readonly string text;

        public ModelDoc2(string text)
        {
            this.text = text;
        }

        public ModelDocExtension Extension { get; } = new ModelDocExtension();

        public int SaveAs3(string newName, int version, int options)
        {
            File.WriteAllText(newName, text);
            return 0;
        }
    }

    public class DrawingDoc : ModelDoc2
    {
        private readonly string[] sheetNames;
        private string currentSheet;

        public DrawingDoc(string text) : base(text)
        {
            sheetNames = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public object GetSheetNames()
        {
            return sheetNames;
        }

        public bool ActivateSheet(string name)
        {
            currentSheet = name;
            return true;
        }

        public object GetCurrentSheet()
        {
            return new Sheet(currentSheet);
        }
    }

    public class Sheet
    {
        internal readonly string Name;

        public Sheet(string name)
        {
            Name = name;
        }
    }

    public class ExportPdfData
    {
        internal DispatchWrapper[] Sheets;

        public bool SetSheets(int which, object sheets)
        {
            Sheets = (DispatchWrapper[])sheets;
            return true;
        }
    }

    public class ModelDocExtension
    {
        public bool SaveAs(string name, int version, int options, object exportData, ref int errors, ref int warnings)
        {
            var sheets = ((ExportPdfData)exportData).Sheets;
            File.WriteAllLines(name, sheets.Select(wrapper => ((Sheet)wrapper.WrappedObject).Name));
            return true;
        }
    }
}

namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocASSEMBLY = 2,
        swDocDRAWING = 3
    }

    public enum swOpenDocOptions_e
    {
        swOpenDocOptions_Silent = 1
    }

    public enum swSaveAsVersion_e
    {
        swSaveAsCurrentVersion = 0
    }

    public enum swSaveAsOptions_e
    {
        swSaveAsOptions_Silent = 1
    }

    public enum swExportDataFileType_e
    {
        swExportPdfData = 1
    }

    public enum swExportDataSheetsToExport_e
    {
        swExportData_ExportSpecifiedSheets = 1
    }
}

namespace SolidWorks.Interop.swpublished
{
}
