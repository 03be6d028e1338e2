/*
 * Runs the ReplaceText program in-process through its assembly entry point and checks its exit
 * codes, console text and output files. Each test writes input and rule files into a temporary
 * directory, calls Run with command-line arguments, then compares what was printed and written.
 * Console output is captured only for the length of one run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace ReplaceText.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own directory
        /// and reused names such as in.txt never collide.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private static (int, string) Run(params string[] args)
        {
            // Console.Out is swapped for a StringWriter so the program's printed text can be
            // returned; the finally block puts the original writer back even if the entry point
            // throws.
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The cast to int below relies on the entry point returning an int exit code.
                object result = Assembly.Load("ReplaceText").EntryPoint.Invoke(null, new object[] { args });
                return ((int)result, output.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ReplacesWithExplicitTable()
        {
            string input = Write("in.txt", "hello world\nfoo\tbar\n");
            // A tab splits search text from replacement, and the expected output shows escapes in
            // rules become real characters: "foo\tbar" turns into "FOO\nbar". The "not a pair"
            // line has no tab and changes nothing.
            string table = Write("rules.txt", "hello\thi\nfoo\\t\tFOO\\n\nnot a pair\n");
            string output = Path.Combine(dir, "out.txt");

            (int code, string printed) = Run(input, output, "-t", table);

            Assert.Equal(0, code);
            Assert.Contains("Replacement completed!", printed);
            Assert.Equal("hi world\nFOO\nbar\n", File.ReadAllText(output, Encoding.UTF8));
        }

        [Fact]
        public void UsesTableBesideInputByDefault()
        {
            string input = Write("in.txt", "hello\n");
            // No -t option is passed, so the program must find table.txt beside the input file.
            Write("table.txt", "hello\tbye\n");
            string output = Path.Combine(dir, "out.txt");

            (int code, _) = Run(input, output);

            Assert.Equal(0, code);
            Assert.Equal("bye\n", File.ReadAllText(output));
        }

        [Fact]
        public void ReadsInputInGivenEncoding()
        {
            string input = Path.Combine(dir, "sj.txt");
            // Raw bytes keep this file out of UTF-8, so only the -enc value lets it decode; the
            // expected result also shows the CRLF ending written as "\n".
            File.WriteAllBytes(input, new byte[] { 0x93, 0xFA, 0x96, 0x7B, 0x8C, 0xEA, 0x0D, 0x0A });
            string table = Write("rules.txt", "日本\t英\n");
            string output = Path.Combine(dir, "out.txt");

            (int code, _) = Run(input, output, "-enc", "shift_jis", "-t", table);

            Assert.Equal(0, code);
            Assert.Equal("英語\n", File.ReadAllText(output, Encoding.UTF8));
        }

        [Fact]
        public void PrintsUsageForTooFewArguments()
        {
            (int code, string printed) = Run("in.txt");

            Assert.Equal(-1, code);
            Assert.StartsWith("usage : ReplaceText.exe inputfile outputfile", printed);
        }

        [Fact]
        public void ReportsMissingTableAndFailedOutput()
        {
            string input = Write("in.txt", "hello\n");
            string missing = Path.Combine(dir, "missing.txt");
            string table = Write("rules.txt", "hello\tbye\n");
            // The "no" folder does not exist, so writing here must fail.
            string badOutput = Path.Combine(dir, "no", "out.txt");
            string leftover = Path.Combine(dir, "left.txt");

            (int missingCode, string missingPrinted) = Run(input, Path.Combine(dir, "out.txt"), "-t", missing);
            (int outputCode, string outputPrinted) = Run(input, badOutput, "-t", table);
            (int sameCode, _) = Run(input, input, "-t", table);
            (int noInputCode, _) = Run(missing, leftover, "-t", table);

            // A missing table gives -1, while a failed write, matching input and output paths, or
            // a missing input give -2.
            Assert.Equal(-1, missingCode);
            Assert.Contains($"{missing} is not found.", missingPrinted);
            Assert.Equal(-2, outputCode);
            Assert.Contains($"Failed to output {badOutput}.", outputPrinted);
            Assert.Equal(-2, sameCode);
            // Using the input as output must leave the input file unchanged.
            Assert.Equal("hello\n", File.ReadAllText(input));
            Assert.Equal(-2, noInputCode);
            // A failed run with a missing input creates no output file.
            Assert.False(File.Exists(leftover));
        }
    }
}
