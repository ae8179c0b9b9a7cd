// Stand-in for the external C compiler (cvavr.exe), which cannot be had here. Its first argument
// is the project (.prj) file: -n <device> <file> writes a new project, -d <device> sets the chip,
// -b/-ba (-dbg/-rel) checks the files of [Files] for #error/#warning, lists their #include "..."
// headers and, without errors, writes the configuration's list and exe files; -cl deletes them,
// -s <files> checks those files only, no switch prints the chip and files. Programmer switches
// are printed with the command line, not acted on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

static class Program
{
    [DllImport("kernel32")]
    static extern uint GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, uint nSize, string filePath);
    [DllImport("kernel32")]
    static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

    static readonly string[] Keywords = { "if", "while", "for", "switch", "return", "sizeof" };
    static string prj;

    static string Read(string section, string key)
    {
        var value = new StringBuilder(260);
        GetPrivateProfileString(section, key, "", value, 260, prj);
        return value.ToString();
    }

    static void Write(string section, string key, string value)
    {
        WritePrivateProfileString(section, key, value, prj);
    }

    static string InProject(string file)
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(prj), file.Trim('"').Replace('\\', '/')));
    }

    static List<string> ProjectFiles()
    {
        int count;
        int.TryParse(Read("Files", "Files"), out count);
        return Enumerable.Range(1, count).Select(i => Read("Files", "F" + i)).ToList();
    }

    // Prints the #error and #warning lines of a source file; true when there was an error.
    static bool Check(string path, string text)
    {
        bool error = false;
        foreach (Match m in Regex.Matches(text, @"^[ \t]*#[ \t]*(error|warning)\b[ \t]*(.*?)\r?$", RegexOptions.Multiline))
        {
            error |= m.Groups[1].Value == "error";
            int line = text.Take(m.Index).Count(c => c == '\n') + 1;
            Console.WriteLine((m.Groups[1].Value == "error" ? "Error: " : "Warning: ") + path + "(" + line + "): " + m.Groups[2].Value);
        }
        return error;
    }

    // One "_f:" label for each function defined in the file, one "RCALL _g" for each call in it.
    static void Assemble(string text, StringBuilder asm)
    {
        text = Regex.Replace(text, @"/\*.*?\*/|//[^\n]*|^\s*#[^\n]*|""(\\.|[^""\\])*""|'(\\.|[^'\\])*'", " ", RegexOptions.Singleline | RegexOptions.Multiline);
        int depth = 0, bodyStart = 0, declStart = 0;
        string function = null;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '{' && depth++ == 0)
            {
                Match m = Regex.Match(text.Substring(declStart, i - declStart), @"(\w+)\s*\([^()]*\)\s*$");
                function = m.Success ? m.Groups[1].Value : null;
                bodyStart = i;
            }
            else if (text[i] == '}' && --depth == 0)
            {
                if (function != null)
                {
                    asm.AppendLine("_" + function + ":");
                    foreach (Match call in Regex.Matches(text.Substring(bodyStart, i - bodyStart), @"\b([A-Za-z_]\w*)\s*\("))
                    {
                        if (!Keywords.Contains(call.Groups[1].Value))
                            asm.AppendLine("\tRCALL _" + call.Groups[1].Value);
                    }
                    // The body yields no instructions here, only the calls and this RET, where a
                    // real compiler's .asm holds the code generated for the function.
                    asm.AppendLine("\tRET");
                }
                declStart = i + 1;
            }
            else if (text[i] == ';' && depth == 0)
            {
                declStart = i + 1;
            }
        }
    }

    static int Main(string[] args)
    {
        Console.WriteLine("cvavr " + string.Join(" ", args));
        prj = Path.GetFullPath(args[0].Trim('"'));
        string name = Path.GetFileNameWithoutExtension(prj);
        List<string> switches = args.Skip(1).ToList();
        if (switches.Contains("-n"))
        {
            int n = switches.IndexOf("-n");
            File.Delete(prj);
            Write("Project", "Chip", switches[n + 1]);
            Write("Files", "Files", "1");
            Write("Files", "F1", switches[n + 2].Trim('"'));
            return 0;
        }
        if (switches.Contains("-d"))
        {
            Write("Project", "Chip", switches[switches.IndexOf("-d") + 1]);
            return 0;
        }

        string config = "Config" + (switches.Contains("-rel") ? "1" : "0");
        string listDir = InProject(Read(config, "ListDir")), exeDir = InProject(Read(config, "ExeDir"));
        string[] outputs = new[] { ".asm", ".lst", ".map" }.Select(e => Path.Combine(listDir, name + e))
            .Concat(new[] { ".hex", ".rom", ".eep" }.Select(e => Path.Combine(exeDir, name + e))).ToArray();
        bool error = false;
        if (switches.Contains("-cl"))
        {
            foreach (string output in outputs)
                File.Delete(output);
        }
        else if (switches.Contains("-s"))
        {
            foreach (string path in switches.Skip(switches.IndexOf("-s") + 1).TakeWhile(s => !s.StartsWith("-")).SelectMany(s => s.Split(';')).Select(InProject))
                error |= Check(path, File.ReadAllText(path));
        }
        else if (switches.Contains("-b") || switches.Contains("-ba"))
        {
            List<string> files = ProjectFiles();
            Write("HeadersList", null, null);
            Write("HeadersList", "Files", files.Count.ToString());
            var asm = new StringBuilder("; " + name + ".asm from " + string.Join(", ", files) + Environment.NewLine);
            for (int i = 0; i < files.Count; i++)
            {
                string path = InProject(files[i]), text = File.ReadAllText(path);
                error |= Check(path, text);
                var headers = Regex.Matches(text, @"^\s*#\s*include\s*""([^""]+)""", RegexOptions.Multiline);
                Write("Header" + (i + 1), null, null);
                Write("Header" + (i + 1), "Files", headers.Count.ToString());
                for (int j = 0; j < headers.Count; j++)
                    Write("Header" + (i + 1), "F" + (j + 1), headers[j].Groups[1].Value);
                Assemble(text, asm);
            }
            if (!error)
            {
                Directory.CreateDirectory(listDir);
                Directory.CreateDirectory(exeDir);
                foreach (string output in outputs)
                    File.WriteAllText(output, output.EndsWith(".asm") ? asm.ToString() : "; " + Path.GetFileName(output) + " from " + string.Join(", ", files) + Environment.NewLine);
            }
        }
        else
        {
            Console.WriteLine("Chip=" + Read("Project", "Chip"));
            Console.WriteLine("Files=" + string.Join(", ", ProjectFiles()));
        }
        return error ? 1 : 0;
    }
}
