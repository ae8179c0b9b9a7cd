using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ToolchainProvider;

namespace CVMenus
{
    /// <summary>
    /// A window with the function call tree of the last build, read from the compiler's assembly
    /// listing &lt;List&gt;\&lt;project&gt;.asm: a label "_name:" starts function name, and a
    /// "CALL _x" or "RCALL _x" under it is a call of x. The roots are the functions that no other
    /// function calls.
    /// </summary>
    public class FunctionCallTreeView : Form
    {
        private static FunctionCallTreeView _window;
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill };

        private FunctionCallTreeView()
        {
            Text = "Function Call Tree";
            Controls.Add(_tree);
            FormClosed += (sender, e) => _window = null;
        }

        /// <summary>
        /// Opens the window, or brings it up when it is open; update reloads the tree.
        /// </summary>
        public static void DisplayFunctionCallTree(bool update)
        {
            if (_window == null)
            {
                _window = new FunctionCallTreeView();
                update = true;
            }
            if (update)
            {
                _window.LoadTree();
            }
            _window.Show();
        }

        private void LoadTree()
        {
            var calls = new Dictionary<string, List<string>>();
            string asmFile = (CVAVRConfig.List != null && CVAVRConfig.PrjPath != null) ? Path.Combine(CVAVRConfig.List, Path.GetFileNameWithoutExtension(CVAVRConfig.PrjPath) + ".asm") : null;
            if (asmFile != null && File.Exists(asmFile))
            {
                List<string> current = null;
                foreach (string line in File.ReadAllLines(asmFile))
                {
                    Match label = Regex.Match(line, @"^_(\w+):");
                    Match call = Regex.Match(line, @"^\s*R?CALL\s+_(\w+)", RegexOptions.IgnoreCase);
                    if (label.Success)
                    {
                        if (!calls.TryGetValue(label.Groups[1].Value, out current))
                        {
                            calls[label.Groups[1].Value] = current = new List<string>();
                        }
                    }
                    else if (call.Success && current != null && !current.Contains(call.Groups[1].Value))
                    {
                        current.Add(call.Groups[1].Value);
                    }
                }
            }
            _tree.Nodes.Clear();
            foreach (string function in calls.Keys.Where(f => !calls.Any(c => c.Key != f && c.Value.Contains(f))))
            {
                _tree.Nodes.Add(CreateNode(function, calls, new List<string>()));
            }
            _tree.ExpandAll();
        }

        // A function already on the path from the root is shown once more, without its calls.
        private static TreeNode CreateNode(string function, Dictionary<string, List<string>> calls, List<string> path)
        {
            TreeNode node = new TreeNode(function);
            List<string> callees;
            if (!path.Contains(function) && calls.TryGetValue(function, out callees))
            {
                path.Add(function);
                foreach (string callee in callees)
                {
                    node.Nodes.Add(CreateNode(callee, calls, path));
                }
                path.Remove(function);
            }
            return node;
        }
    }
}
