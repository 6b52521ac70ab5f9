/*
 * Converts files from the command line through a SolidWorks instance created over COM. Main reads
 * a mode flag and one or more paths, and hands each path to transformPdf, which writes every sheet
 * of a drawing to a PDF, or to transformStep, which saves a part as .SLDPRT and then as .STEP
 * beside the input. StartSwApp and GetSwAppFromProcess obtain an application object another way:
 * they launch an executable and search the running object table for a moniker that carries its
 * process id.
 */
using System;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using Microsoft.VisualBasic;
namespace WelleRio.Sample
{
    class Program
    {
        /// <summary>
        /// Passed with value 3 to SetUserPreferenceIntegerValue in transformStep, before the first
        /// save.
        /// </summary>
        private const int StepExportPreference = 201;

        /// <summary>
        /// Supplies the bind context from which GetSwAppFromProcess reaches the running object
        /// table and reads moniker display names.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);


        /// <summary>
        /// Each output path is the input path with its last extension replaced, so C:\a\x.step
        /// yields C:\a\x.SLDPRT and then C:\a\x.STEP. The error and warning codes from OpenDoc6 are
        /// read nowhere, and the method returns 1 whenever it finishes.
        /// </summary>
        private static int transformStep(string transfermPath, ISldWorks swApp)
        {
            string modelPath;
            string savePath;
            int modelError = 0;
            int modelWarning = 0;
            modelPath = Path.ChangeExtension(transfermPath, ".SLDPRT");

            var swModel = swApp.OpenDoc6(transfermPath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref modelError, ref modelWarning);
            swApp.SetUserPreferenceIntegerValue(StepExportPreference, 3);
            swModel.SaveAs3(modelPath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);

            // The STEP save runs on the document opened from the .SLDPRT just written, not on the
            // one opened from the input.
            swModel = swApp.OpenDoc6(modelPath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref modelError, ref modelWarning);

            savePath = Path.ChangeExtension(transfermPath, ".STEP");
            swModel.SaveAs3(savePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent);

            return 1;
        }

        /// <summary>
        /// Opens a drawing with the window hidden, gathers a Sheet object for each sheet name, and
        /// exports those sheets to a .pdf with the same base name. The drawing is then closed by
        /// its path.
        /// </summary>
        private static int transformPdf(string transfermPath, ISldWorks swApp)
        {
            ExportPdfData exportData = null;
            ModelDocExtension swModelDocExt = null;
            DrawingDoc swDrawing = null;
            Sheet swSheet = null;

            string savePath;

            int err = 0;
            int warn = 0;

            string[] sheetArray = null;

            savePath = Path.ChangeExtension(transfermPath, ".pdf");

            swApp.Visible = false;
            var swDraw = swApp.OpenDoc6(transfermPath, (int)swDocumentTypes_e.swDocDRAWING, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref err, ref warn);
            swModelDocExt = swDraw.Extension;
            exportData = (ExportPdfData)swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);

            swDrawing = (DrawingDoc)swDraw;
            sheetArray = (string[])swDrawing.GetSheetNames();

            int sheetCount = sheetArray.Length;

            DispatchWrapper[] sheetsToExport = new DispatchWrapper[sheetCount];

            for (int i = 0; i < sheetCount; i++)
            {
                // GetCurrentSheet returns only the active sheet, so each sheet is activated in
                // turn before it is fetched.
                swDrawing.ActivateSheet(sheetArray[i]);
                swSheet = (Sheet)swDrawing.GetCurrentSheet();
                // DispatchWrapper lets the array marshal as IDispatch objects, which SetSheets
                // takes for the specified-sheets mode.
                sheetsToExport[i] = new DispatchWrapper(swSheet);
            }

            exportData.SetSheets((int)swExportDataSheetsToExport_e.swExportData_ExportSpecifiedSheets, sheetsToExport);

            swModelDocExt.SaveAs(savePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, exportData, ref err, ref warn);
            swApp.QuitDoc(transfermPath);
            return 1;
        }

        static void Main(string[] args)
        {
            // The application object is created before the arguments are checked, so it is also
            // created when the arguments are invalid.
            var swApp = Interaction.CreateObject("SldWorks.Application") as ISldWorks;

            if (args.Length < 2)
            {
                Console.WriteLine("请提供转换类型参数 (-pdf 或 -ostep) 和至少一个文件路径。");
                return;
            }

            string transformType = args[0]; // 第一个参数为类型标志
            string[] transfermPathArr = args.Skip(1).ToArray(); // 剩余参数为文件路径

            Console.WriteLine("接收到的文件路径如下:");
            foreach (string filePath in transfermPathArr)
            {
                Console.WriteLine(filePath);
                // The flag is tested for each path. An unknown flag prints a message and returns
                // on the first path, before any conversion.
                if (transformType == "-pdf")
                {
                    transformPdf(filePath, swApp);
                }
                else if (transformType == "-ostep")
                {
                    
                    transformStep(filePath, swApp);
                }
                else
                {
                    Console.WriteLine($"未知的转换类型: {transformType}，请使用 -pdf 或 -ostep。");
                    return;
                }
            }

            // ExitApp is called only in STEP mode. In PDF mode the application is not told to
            // exit.
            if (transformType == "-ostep")
            {
                swApp.ExitApp();
            }
            return;
        }

        /// <summary>
        /// Starts the executable and polls GetSwAppFromProcess with no delay until it returns an
        /// object. If the elapsed time exceeds timeoutSec (10 by default), it throws
        /// TimeoutException.
        /// </summary>
        private static ISldWorks StartSwApp(string appPath, int timeoutSec = 10)
        {
            var timeout = TimeSpan.FromSeconds(timeoutSec);
            var start = DateTime.Now;

            var proc = Process.Start(appPath);

            ISldWorks app = null;

            while (app == null)
            {
                if (DateTime.Now - start > timeout)
                {
                    throw new TimeoutException();
                }

                app = GetSwAppFromProcess(proc.Id);
            }

            return app;
        }

        private static ISldWorks GetSwAppFromProcess(int processId)
        {
            // For process 4120 the moniker display name sought is SolidWorks_PID_4120. The match
            // ignores case.
            string lookingfor = "SolidWorks_PID_" + processId.ToString();

            IBindCtx bc = null;
            IRunningObjectTable rot = null;
            IEnumMoniker em = null;

            try
            {
                CreateBindCtx(0, out bc);
                bc.GetRunningObjectTable(out rot);
                rot.EnumRunning(out em);

                IMoniker[] mks = new IMoniker[1];

                // Next returns 0 while it fetches a moniker, one moniker per call. The loop ends
                // when the table is exhausted.
                while (em.Next(1, mks, IntPtr.Zero) == 0)
                {
                    IMoniker mk = mks.First();

                    string name = null;

                    if (mk != null)
                    {
                        // A moniker whose name cannot be read leaves name null, so it never
                        // matches and the search goes on.
                        try
                        {
                            mk.GetDisplayName(bc, null, out name);
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }

                    if (string.Equals(lookingfor, name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        object app = null;

                        rot.GetObject(mk, out app);

                        return app as ISldWorks;
                    }
                }
            }
            finally
            {
                // The enumerator, table and bind context are released on both return paths. The
                // returned application is not released.
                if (em != null)
                {
                    Marshal.ReleaseComObject(em);
                }

                if (rot != null)
                {
                    Marshal.ReleaseComObject(rot);
                }

                if (bc != null)
                {
                    Marshal.ReleaseComObject(bc);
                }
            }
            // A null result tells StartSwApp to keep polling.
            return null;
        }
    }
}
