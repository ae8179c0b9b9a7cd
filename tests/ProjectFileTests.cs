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
        public void GetCVPrjConfigLoadsTheChosenConfiguration()
        {
            AddToPrj("[Config0]\nExeDir=D\\Exe\nListDir=D\\List\nUseVectorsASM=1\n[Config1]\nExeDir=R\\Exe\nListDir=R\\List\nUseExternalStartupASM=1\n");
            CVAVRConfig.PrjPath = Path.Combine(Folder, "blink.prj");
            CVAVRConfig.PrjDir = Folder;
            CVAVRConfig.GetCVPrjConfig(1);
            Assert.Equal(new object[] { Path.Combine(Folder, "R\\List"), Path.Combine(Folder, "R\\Exe"), true, false },
                new object[] { CVAVRConfig.List, CVAVRConfig.Bin, CVAVRConfig.UseExternalStartupASM, CVAVRConfig.UseVectorsASM });
            CVAVRConfig.GetCVPrjConfig(0);
            Assert.Equal(new object[] { Path.Combine(Folder, "D\\List"), false, true },
                new object[] { CVAVRConfig.List, CVAVRConfig.UseExternalStartupASM, CVAVRConfig.UseVectorsASM });
        }

        [Fact]
        public void PrjFileUpdaterWritesWhatGetCVPrjConfigReadsBack()
        {
            Program.Open(Host, Path.Combine(Folder, "blink.cproj"), "Debug");
            var updater = new PrjFileUpdater("\"blink.prj\"");
            updater.SetFileList(new List<string> { "a.c", "b.c", "c.c" });
            updater.SetFileList(new List<string> { "a.c", "b.c" });
            updater.SetOutputDirectories();
            Assert.Contains("Files=2", PrjText);
            Assert.Contains("F2=b.c", PrjText);
            Assert.DoesNotContain("F3=", PrjText);
            CVAVRConfig.GetCVPrjConfig(1);
            Assert.Equal(Path.Combine(Folder, "Release\\List"), CVAVRConfig.List);
            Assert.Equal(Path.Combine(Folder, "Release\\Exe"), CVAVRConfig.Bin);
        }

        [Fact]
        public void CallTreeHasTheUncalledFunctionsAsRootsAndShowsRecursionOnce()
        {
            AddToPrj("[Config0]\nListDir=List\n");
            CVAVRConfig.PrjPath = Path.Combine(Folder, "blink.prj");
            CVAVRConfig.PrjDir = Folder;
            CVAVRConfig.GetCVPrjConfig(0);
            Directory.CreateDirectory(CVAVRConfig.List);
            File.WriteAllText(Path.Combine(CVAVRConfig.List, "blink.asm"),
                "_main:\n\tRCALL _init\n\tCALL _fact\n\tRET\n_isr:\n\tRCALL _init\n_init:\n\tRCALL _delay\n_delay:\n\tRET\n_fact:\n\tRCALL _fact\n");
            FunctionCallTreeView.DisplayFunctionCallTree(true);
            FunctionCallTreeView window = Application.OpenForms.OfType<FunctionCallTreeView>().Single();
            string tree = Show(window.Controls.OfType<TreeView>().Single().Nodes);
            window.Close();
            Assert.Equal("main(init(delay)fact(fact))isr(init(delay))", tree);
        }

        private static string Show(TreeNodeCollection nodes)
        {
            return string.Concat(nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Show(n.Nodes) + ")" : "")));
        }
    }
}
