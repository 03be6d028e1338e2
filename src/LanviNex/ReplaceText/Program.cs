/*
 * Applies a table of string replacements to a text file and writes the result. Each table line
 * holds a search string and a replacement, separated by a tab. The input file is read line by line
 * in the chosen encoding, and the replacements are applied to each line in turn. Output is written
 * as UTF-8. Main returns -1 for too few arguments or a missing table, -2 if reading or writing
 * fails, and 0 on success.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace ReplaceText
{
    class Program
    {
        static void Help()
        {
            Console.WriteLine("usage : ReplaceText.exe inputfile outputfile [-enc encoding(utf-8, shift_jis etc)] [-t path to tablefile]");
            Console.WriteLine("default value : -enc utf-8, t=>table.txt");
        }
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Help();
                return -1;
            }
            string inputFile = args[0];
            string outputFile = args[1];
            string enc = "utf-8";
            string tableFile = Path.Combine(Directory.GetParent(inputFile).FullName, "table.txt");
            // Options are read only as pairs at positions 2–3 and 4–5, and unrecognised flags are
            // ignored. For example, "in out -t t.txt -enc shift_jis" sets both values, but a flag
            // given without its value is dropped.
            if(args.Length >= 4)
            {
                if(args[2] == "-enc")
                {
                    enc = args[3];
                }else if(args[2] == "-t")
                {
                    tableFile = args[3];
                }
            }
            if (args.Length >= 6)
            {
                if (args[4] == "-enc")
                {
                    enc = args[5];
                }
                else if (args[4] == "-t")
                {
                    tableFile = args[5];
                }
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();

            if (!File.Exists(tableFile))
            {
                Console.WriteLine($"{tableFile} is not found.");
                return -1;
            }

            try
            {
                using (StreamReader sr = new StreamReader(tableFile))
                {
                    string line;
                    while((line = sr.ReadLine()) != null)
                    {
                        // Only the first two tab-separated fields are used, and lines without a
                        // tab are skipped. If a key is repeated, the later line overwrites the
                        // earlier one.
                        string[] word = line.Split('\t');
                        if (word.Length >= 2)
                        {
                            // A literal backslash-n or backslash-t becomes a real newline or tab.
                            // A key ending in a newline can therefore match only at the end of a
                            // line, because of the newline appended below.
                            word[0] = word[0].Replace("\\n", "\n");
                            word[0] = word[0].Replace("\\t", "\t");
                            word[1] = word[1].Replace("\\n", "\n");
                            word[1] = word[1].Replace("\\t", "\t");
                            dict[word[0]] = word[1];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to read the table file. couse : " + ex.Message);
                return -2;
            }

            Console.WriteLine("Completed reading table file.");

            // Registering the provider makes code-page encodings such as shift_jis available to
            // GetEncoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding targetEncoding = Encoding.GetEncoding(enc);

            Console.WriteLine("inputfile encoding: " + targetEncoding.ToString());

            try
            {
                using (StreamReader sr = new StreamReader(inputFile, targetEncoding))
                {
                    // FileMode.Create truncates any existing output file.
                    using (StreamWriter sw = new StreamWriter(new FileStream(outputFile, FileMode.Create, FileAccess.Write, FileShare.None), Encoding.UTF8))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // ReadLine strips line terminators, so every output line ends with a
                            // bare newline, even where the input used CRLF.
                            string res = line + "\n";
                            // Replacements run one after another in dictionary enumeration order,
                            // so a later key can match text inserted by an earlier one. With a→b
                            // and b→c, "a" can end up as "c".
                            foreach(string key in dict.Keys)
                            {
                                res = res.Replace(key, dict[key]);
                            }
                            sw.Write(res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to output {outputFile}. couse : {ex.Message}");
                return -2;
            }
            Console.WriteLine("Replacement completed!");
            return 0;
        }
    }
}
