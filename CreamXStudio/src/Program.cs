/*
 * Command-line entry of the studio, run as a separate process. Every failure goes through Fail,
 * which points to the log and returns exit code 1, while a full run returns 0.
 * SessionData.Instance carries the state from step to step, so the project has to open before the
 * scene path can be built from it.
 */
using System;
using CreamXEngine.SceneGraph;
using CreamXStudio.Classes;

namespace CreamXStudio
{
    static class Program
    {
        /// <summary>
        /// Opens the project file given, lists its components, opens its scene and saves both back.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
                return Fail("Usage: CreamXStudio.exe <project file>");

            SessionData session = SessionData.Instance;
            session.OpenProject(args[0]);
            CreamXProjectSettings project = session.ProjectSettings;
            // A failed open shows up here only as ProjectSettings still being null after
            // OpenProject.
            if (project == null)
                return Fail("The project " + args[0] + " did not open");
            Console.WriteLine("Project: " + project.ProjectName);
            foreach (string friendlyName in project.CreamXComponents.Keys)
                Console.WriteLine("Component: " + friendlyName);

            // Plain concatenation puts no separator between RootDIR and SceneDataPath, so one of
            // them has to carry it, as a RootDIR ending in a slash does.
            session.OpenScene(project.RootDIR + project.SceneDataPath);
            if (session.CurrentScene == null)
                return Fail("The scene " + project.SceneDataPath + " did not open");
            CreamXSceneData scene = session.CurrentScene.SceneData;
            Console.WriteLine("Scene: " + scene.Materials.Count + " materials, " + scene.TemplateObjects.Count + " template objects, " + scene.Objects.Count + " objects");

            session.SaveProject();
            return 0;
        }

        static int Fail(string message)
        {
            Console.WriteLine(message + "; errors are logged in CreamXStudioLog.log");
            return 1;
        }
    }
}
