/*
 * Runs the program's entry point end to end on files written into a fresh temporary directory,
 * then checks what it printed and which files it left there. xUnit builds a new instance per test,
 * so each test gets its own directory and file counts never see another test's output. Drawings
 * are written as text whose lines become sheet names, so a PDF's lines compare directly with them.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace WelleRio.Sample.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path, created by the constructor and deleted recursively,
        /// outputs included, by Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        // Runs the program's own Main with the given arguments and returns what it printed.
        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            // The real writer is kept so the finally block restores it even if Main throws;
            // otherwise later tests would print into a discarded StringWriter.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main is found through the assembly named Program and gets the args array as its
                // single parameter.
                Assembly.Load("Program").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void PdfHoldsEverySheetOfEachDrawingInOrder()
        {
            string a = Write("a.SLDDRW", "Sheet1\nDetail A\nBOM\n");
            string b = Write("b.SLDDRW", "Front\n");

            // Each PDF lands beside its drawing under the same base name: a.SLDDRW gives a.pdf
            // with its three sheets in file order.
            Run("-pdf", a, b);

            Assert.Equal(new[] { "Sheet1", "Detail A", "BOM" }, File.ReadAllLines(Path.Combine(dir, "a.pdf")));
            Assert.Equal(new[] { "Front" }, File.ReadAllLines(Path.Combine(dir, "b.pdf")));
        }

        [Fact]
        public void OstepSavesEachFileAsPartAndStepBesideIt()
        {
            string a = Write("a.igs", "first model");
            string b = Write("b.igs", "second model");

            Run("-ostep", a, b);

            Assert.Equal("first model", File.ReadAllText(Path.Combine(dir, "a.SLDPRT")));
            Assert.Equal("first model", File.ReadAllText(Path.Combine(dir, "a.STEP")));
            Assert.Equal("second model", File.ReadAllText(Path.Combine(dir, "b.SLDPRT")));
            Assert.Equal("second model", File.ReadAllText(Path.Combine(dir, "b.STEP")));
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintUsage()
        {
            string a = Write("a.SLDDRW", "Sheet1\n");

            string output = Run(a);

            Assert.Equal("请提供转换类型参数 (-pdf 或 -ostep) 和至少一个文件路径。" + Environment.NewLine, output);
            // Only the input file remains, so nothing was written.
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void UnknownFlagConvertsNothing()
        {
            string a = Write("a.SLDDRW", "Sheet1\n");
            string b = Write("b.SLDDRW", "Front\n");

            string output = Run("-x", a, b);

            Assert.Equal(string.Join(Environment.NewLine, "接收到的文件路径如下:", a, "未知的转换类型: -x，请使用 -pdf 或 -ostep。", ""), output);
            // The two inputs are the only files, so nothing was converted; the output lists each
            // path before the error line.
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }
    }
}
