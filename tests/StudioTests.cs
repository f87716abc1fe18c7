/*
 * Checks the studio end to end. The exe runs under mono in a fresh temporary directory on copies
 * of the sample project, and the test compares its output, exit code, log and saved files.
 * SessionData and ContentBuilder are also driven in memory. Each test gets its own directory, so
 * logs and saved files never mix between runs. The sample folder is only read from, since the
 * studio saves over the copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using CreamX.Components;
using CreamXEngine.Components;
using CreamXEngine.Content;
using CreamXEngine.Core;
using CreamXEngine.Engine.Attributes;
using CreamXEngine.SceneGraph;
using CreamXStudio;
using CreamXStudio.Classes;
using Xunit;

namespace Tests
{
    public class StudioTests
    {
        /// <summary>
        /// Four levels up from the directory of the test assembly.
        /// </summary>
        static readonly string SampleDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../sample"));

        static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs the studio's exe in dir, so that its log lands there, and returns its exit code.
        /// </summary>
        static int RunStudio(string dir, string projectFile, out string output)
        {
            // Both paths are quoted so that paths with spaces reach the exe as single arguments.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CreamXStudio.exe") + "\" \"" + projectFile + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = dir;
            // MONO_IOMAP set to all lets Mono match file paths regardless of case and of the
            // separator used.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child never blocks on a
                // full output pipe while the test waits for it.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void StartOpensSampleListsComponentsAndSavesItUnchanged()
        {
            string dir = NewTempDir();
            foreach (string name in new[] { "project.xml", "scene.xml" })
                File.Copy(Path.Combine(SampleDir, name), Path.Combine(dir, name));

            string output;
            Assert.Equal(0, RunStudio(dir, Path.Combine(dir, "project.xml"), out output));

            // The trailing newline pins each whole name, so a line whose name only starts with the
            // expected one does not count.
            foreach (string component in new[] { "EmitterComponent", "FarseerPhysicsComponent", "HealthComponent", "PlayerControllerComponent" })
                Assert.Contains("Component: " + component + "\n", output);
            // The sample scene is expected to hold one material, one template and two placed
            // objects. Program prints them in this form.
            Assert.Contains("Scene: 1 materials, 1 template objects, 2 objects", output);
            // Saving back over the copies has to reproduce the sample byte for byte, so a load and
            // save must lose or reorder nothing.
            foreach (string name in new[] { "project.xml", "scene.xml" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(SampleDir, name)), File.ReadAllBytes(Path.Combine(dir, name)));
        }

        [Fact]
        public void StartFailsAndLogsWhenProjectFileIsMissing()
        {
            string dir = NewTempDir();
            string output;
            // The printed message points to the log file that Fail names.
            Assert.Equal(1, RunStudio(dir, Path.Combine(dir, "missing.xml"), out output));
            Assert.Contains("CreamXStudioLog.log", output);
            // A second failing run in the same directory is expected to add to the log rather than
            // replace it, so both file names appear.
            Assert.Equal(1, RunStudio(dir, Path.Combine(dir, "other.xml"), out output));
            string log = File.ReadAllText(Path.Combine(dir, "CreamXStudioLog.log"));
            Assert.Contains("missing.xml", log);
            Assert.Contains("other.xml", log);
        }

        [Fact]
        public void SavingAPlacedObjectKeepsItsComponentsMountPoints()
        {
            string dir = NewTempDir();
            File.Copy(Path.Combine(SampleDir, "project.xml"), Path.Combine(dir, "project.xml"));
            // The session is built by hand rather than through Instance, and its scene file does
            // not exist yet, so SaveProject creates it in the temporary directory.
            SessionData session = new SessionData();
            session.ProjectSettings = new CreamXProjectSettings { FileName = Path.Combine(dir, "project.xml") };
            session.CurrentScene = new CreamXSceneSettings { Filename = Path.Combine(dir, "scene.xml"), SceneData = new CreamXSceneData() };
            MountsComponent mounts = new MountsComponent { MountPoints = new List<MountPoint> { new MountPoint { Name = "Gun" } } };
            session.CurrentScene.SceneData.Objects.Add(new CreamXObject { Name = "Turret", Components = { mounts } });

            session.SaveProject();
            XmlDocument scene = new XmlDocument();
            scene.Load(session.CurrentScene.Filename);
            // Components are written as elements named by their full type name,
            // Tests.MountsComponent here, and a list property as nested elements of its items.
            Assert.Equal("Gun", scene.SelectSingleNode("//Object/Components/Tests.MountsComponent/MountPoints/MountPoint/Name").InnerText);
        }

        /// <summary>
        /// The scene is opened in memory: the sample holds a FarseerPhysicsComponent, and the first
        /// one made in a process is the one that steps the physics test's simulator.
        /// </summary>
        [Fact]
        public void NewMaterialNamesAreFreeAndMaterialPathsAreFull()
        {
            SessionData session = new SessionData();
            session.ProjectSettings = new CreamXProjectSettings { RootDIR = SampleDir + "/" };
            session.CurrentScene = new CreamXSceneSettings { SceneData = new CreamXSceneData() };
            session.CurrentScene.SceneData.Materials.Add(new CreamXMaterial { Name = "ship" });

            // The name comes from the file name without folder or extension, and is kept when no
            // material already has it.
            Assert.Equal("rock", session.GetNewMaterialName("art/rock.png"));
            // The name ship is taken, so 1 is appended, giving ship1.
            Assert.Equal("ship1", session.GetNewMaterialName("art/ship.png"));
            session.CurrentScene.SceneData.Materials.Add(new CreamXMaterial { Name = "ship1" });
            // With ship1 also taken, another 1 is appended to that candidate, giving ship11 rather
            // than ship2.
            Assert.Equal("ship11", session.GetNewMaterialName("art/ship.png"));

            // RootDIR plus the relative path is SampleDir/../sample/ship.png, which is expected to
            // collapse to SampleDir/ship.png.
            Assert.Equal(Path.Combine(SampleDir, "ship.png"), session.GetFullMaterialPath("../sample/ship.png"));
        }

        [Fact]
        public void ContentBuilderReturnsTheErrorsOfEachBuild()
        {
            string dir = NewTempDir();
            string broken = Path.Combine(dir, "broken.proj");
            string good = Path.Combine(dir, "good.proj");
            // A minimal MSBuild project whose Build target runs the task put in place of the
            // placeholder: an Error task for the broken build, a Message task for the good one.
            string project = "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><Target Name=\"Build\">{0}</Target></Project>";
            File.WriteAllText(broken, string.Format(project, "<Error Text=\"Texture missing\" />"));
            File.WriteAllText(good, string.Format(project, "<Message Text=\"Built\" />"));

            ContentBuilder builder = new ContentBuilder();
            // Using the same builder for both shows that errors from the first build do not carry
            // into the second.
            Assert.Equal(new[] { "Texture missing" }, builder.Build(broken));
            Assert.Empty(builder.Build(good));
        }
    }

    [CreamXComponent("MountsComponent")]
    public class MountsComponent : CreamXComponent
    {
        [CreamXComponentProperty("MountPoints")]
        public List<MountPoint> MountPoints { get; set; }
    }
}
