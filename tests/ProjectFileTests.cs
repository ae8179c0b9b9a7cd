/*
 * Tests how the .prj is written and read back. PrjFileUpdater writes the file list and output
 * directories, which CVAVRConfig.GetCVPrjConfig then reads per configuration index. The call tree
 * window is tested on a hand-written .asm in the Debug list folder. Both tests open the .cproj in
 * Debug first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CVMenus;
using CVUtils;
using IdeHost;
using ToolchainProvider;
using Xunit;

namespace ToolchainTests
{
    public class ProjectFileTests : HostTests
    {
        [Fact]
        public void PrjFileUpdaterWritesWhatGetCVPrjConfigReadsBack()
        {
            // The vectors flag is set only for Config0 and external startup only for Config1, so
            // each read must come from its own section.
            AddToPrj("[Config0]\nUseVectorsASM=1\n[Config1]\nUseExternalStartupASM=1\n");
            Program.Open(Host, Path.Combine(Folder, "blink.cproj"), "Debug");
            // The name is given quoted here and unquoted in the call tree test.
            var updater = new PrjFileUpdater("\"blink.prj\"");
            updater.SetFileList(new List<string> { "a.c", "b.c", "c.c" });
            // The second, shorter list must lower Files to 2 and remove F3.
            updater.SetFileList(new List<string> { "a.c", "b.c" });
            updater.SetOutputDirectories();
            Assert.Contains("Files=2", PrjText);
            Assert.Contains("F2=b.c", PrjText);
            Assert.DoesNotContain("F3=", PrjText);
            // Index 1 reads Release, whose list and exe folders sit under the project folder.
            CVAVRConfig.GetCVPrjConfig(1);
            Assert.Equal(new object[] { Path.Combine(Folder, "Release\\List"), Path.Combine(Folder, "Release\\Exe"), true, false },
                new object[] { CVAVRConfig.List, CVAVRConfig.Bin, CVAVRConfig.UseExternalStartupASM, CVAVRConfig.UseVectorsASM });
            CVAVRConfig.GetCVPrjConfig(0);
            Assert.Equal(new object[] { Path.Combine(Folder, "Debug\\List"), false, true },
                new object[] { CVAVRConfig.List, CVAVRConfig.UseExternalStartupASM, CVAVRConfig.UseVectorsASM });
        }

        [Fact]
        public void CallTreeHasTheUncalledFunctionsAsRootsAndShowsRecursionOnce()
        {
            Program.Open(Host, Path.Combine(Folder, "blink.cproj"), "Debug");
            new PrjFileUpdater("blink.prj").SetOutputDirectories();
            CVAVRConfig.GetCVPrjConfig(0);
            Directory.CreateDirectory(CVAVRConfig.List);
            // main and isr are never called; init is called from both; fact calls itself; one call
            // uses CALL, not RCALL; several labels have no RET.
            File.WriteAllText(Path.Combine(CVAVRConfig.List, "blink.asm"),
                "_main:\n\tRCALL _init\n\tCALL _fact\n\tRET\n_isr:\n\tRCALL _init\n_init:\n\tRCALL _delay\n_delay:\n\tRET\n_fact:\n\tRCALL _fact\n");
            FunctionCallTreeView.DisplayFunctionCallTree(true);
            FunctionCallTreeView window = Application.OpenForms.OfType<FunctionCallTreeView>().Single();
            string tree = Show(window.Controls.OfType<TreeView>().Single().Nodes);
            window.Close();
            // Uncalled functions are the roots in order of appearance, init repeats under each
            // caller, and fact appears once under itself without going deeper.
            Assert.Equal("main(init(delay)fact(fact))isr(init(delay))", tree);
        }

        private static string Show(TreeNodeCollection nodes)
        {
            // Each node's text is followed by its children in parentheses, so the whole tree
            // becomes one string.
            return string.Concat(nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Show(n.Nodes) + ")" : "")));
        }
    }
}
