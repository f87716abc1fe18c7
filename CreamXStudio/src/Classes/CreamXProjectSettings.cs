/*
 * Reads a project's settings from XML, then finds component types by scanning every DLL beside the
 * running executable for classes carrying CreamXComponentAttribute, and indexes them by friendly
 * name. Load fills the members that are not serialized (FileName, RootDIR and the component maps)
 * after deserializing, so Save and GetScenePath expect a project obtained through Load.
 * CreamXSceneSettings pairs a scene file with its project and hands the project's assemblies to
 * the engine's scene loader. Loading failures are appended to a log file by CreamXErrorHandler and
 * reach callers as a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CreamXEngine.Engine.Attributes;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace CreamXStudio.Classes
{
    public class CreamXProjectSettings
    {
        private string _fileName;
        private string _projectName;
        private string _contentRoot;
        private string _outputPath;
        private string _sceneDataPath;
        private string _vsProjFile;

        /// <summary>
        /// Maps each component friendly name to the assembly that defines it. Like every XmlIgnore
        /// member here, it is rebuilt at load time rather than stored in the project file.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Assembly> AttributeInfo = new Dictionary<string, Assembly>();
        /// <summary>
        /// Maps the same friendly names to the component types. Entries are added together with
        /// AttributeInfo, so both maps hold the same keys.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Type> CreamXComponents = new Dictionary<string, Type>();
        [XmlIgnore]
        public string RootDIR = "";

        [XmlIgnore]
        public List<Assembly> Assemblies = new List<Assembly>();

        /// <summary>
        /// Taken from the path passed to Load, so the file's own location is never written into it.
        /// </summary>
        [XmlIgnore]
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        public string ContentRoot
        {
            get { return _contentRoot; }
            set { _contentRoot = value; }
        }

        public string OutputPath
        {
            get { return _outputPath; }
            set { _outputPath = value; }
        }

        public string SceneDataPath
        {
            get { return _sceneDataPath; }
            set { _sceneDataPath = value; }
        }

        public string VisualStudioProjectFile
        {
            get { return _vsProjFile; }
            set { _vsProjFile = value; }
        }

        public static CreamXProjectSettings Load(string filename)
        {
            try
            {
                //////////////////////////////////////////
                //load the xml file!
                XmlSerializer serializer = new XmlSerializer(typeof(CreamXProjectSettings));
                CreamXProjectSettings project;
                // FileMode.Open throws if the file is missing, and that exception is logged by the
                // general catch below.
                using (Stream openStream = System.IO.File.Open(filename, System.IO.FileMode.Open))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // With DTD processing ignored and no resolver, the reader neither processes
                    // DTDs nor fetches external resources while deserializing.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(openStream, readerSettings))
                    {
                        project = (CreamXProjectSettings)serializer.Deserialize(reader);
                    }
                }
                project.FileName = filename;
                // Adds a trailing separator so later paths can be appended directly, for example
                // "C:\Proj\game.cxp" gives "C:\Proj\".
                project.RootDIR = Path.GetDirectoryName(filename) + "\\";
                project.LoadAssemblies();

                return project;
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show("Access Denied to file : " + filename);
                // Callers must handle null from either catch.
                return null;
            }
            catch (Exception ex)
            {
                CreamXErrorHandler.LogError(ex);
                return null;
            }
            //////////////////////////////////////////
        }

        public void LoadAssemblies()
        {
            // Searches the executable's folder, not the project folder, so the same components are
            // found whichever project is opened.
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string[] attributeFiles = Directory.GetFiles(dir, "*.dll");

            Assembly assembly;
            foreach (string s in attributeFiles)
            {
                try
                {
                    // A file that fails to load, or whose types cannot be read, is logged by the
                    // catch below, and the scan moves on to the next DLL.
                    assembly = Assembly.LoadFile(s);

                    //if we have a custom component in assembly then add it!
                    if(assembly != null && this.HasCustomComponent(assembly))
                    {
                        Assemblies.Add(assembly);

                        foreach (Type type in assembly.GetTypes())
                        {
                            if (type.IsDefined(typeof(CreamXComponentAttribute), true))
                            {
                                // Also records the assembly in the session's current project
                                // settings, when one is open, adding it only once.
                                if (SessionData.Instance.ProjectSettings != null && !SessionData.Instance.ProjectSettings.Assemblies.Contains(assembly))
                                {
                                    SessionData.Instance.ProjectSettings.Assemblies.Add(assembly);
                                }

                                object[] attrs = type.GetCustomAttributes(typeof(CreamXComponentAttribute), true);
                                if (attrs.Length > 0)
                                {
                                    CreamXComponentAttribute cxa = attrs[0] as CreamXComponentAttribute;
                                    // When two components share a friendly name, the first one
                                    // found is kept and later ones are skipped, which avoids a
                                    // duplicate-key exception.
                                    if (!AttributeInfo.ContainsKey(cxa.FriendlyName))
                                    {
                                        AttributeInfo.Add(cxa.FriendlyName, assembly);
                                        CreamXComponents.Add(cxa.FriendlyName, type);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CreamXErrorHandler.LogError(ex);
                }
            }

            dir = OutputPath;
        }

        /// <summary>
        /// Returns true as soon as any type in the assembly carries the component attribute,
        /// counting inherited attributes.
        /// </summary>
        private bool HasCustomComponent(Assembly assembly)
        {
            foreach (Type t in assembly.GetTypes())
            {
                object[] attrs = t.GetCustomAttributes(typeof(CreamXComponentAttribute), true);
                if (attrs.Length > 0)
                {
                    return true;
                }
            }

            return false;
        }

        internal string GetScenePath()
        {
            // For example, RootDIR "C:\Proj\" with SceneDataPath "Scenes\level1.xml" yields
            // "C:\Proj\Scenes".
            return Path.GetDirectoryName(RootDIR + SceneDataPath); 
        }

        internal void Save()
        {
            // Overwrites the file from the start, and throws if FileName does not yet exist.
            Stream stream = File.Open(FileName, FileMode.Open, FileAccess.ReadWrite);
            XmlSerializer serializer = new XmlSerializer(typeof(CreamXProjectSettings));
            serializer.Serialize(stream, this);
            // Truncates at the end of the new XML, so leftover bytes from a longer previous
            // version do not remain.
            stream.SetLength(stream.Position);
            stream.Close();
        }
    }

    public class CreamXSceneSettings
    {
        public CreamXProjectSettings ProjectParent;
        public string Filename;

        public CreamXEngine.SceneGraph.CreamXSceneData SceneData;

        public static CreamXSceneSettings LoadSceneData(string filename, CreamXProjectSettings project)
        {
            try
            {
                CreamXSceneSettings settings = new CreamXSceneSettings();
                settings.ProjectParent = project;
                settings.Filename = filename;
                // Passing the project's assemblies lets the engine resolve component types in the
                // scene. A null project throws here, and that error is logged and returns null.
                settings.SceneData = CreamXEngine.GameEngine.CreamXGameEngine.LoadSceneStatic(filename, project.Assemblies);

                return settings;
            }
            catch (Exception ex)
            {
                CreamXErrorHandler.LogError(ex);
                return null;
            }
        }
    }

    public static class CreamXErrorHandler
    {
        private static System.IO.StreamWriter _stream;
        
        /// <summary>
        /// Creates an empty log in the current working directory on first use, because the path is
        /// relative.
        /// </summary>
        static CreamXErrorHandler()
        {
            if (!System.IO.File.Exists("CreamXStudioLog.log"))
            {
                System.IO.File.Create("CreamXStudioLog.log").Close();
            }
        }

        public static void LogError(Exception err)
        {
            // Opens in append mode and closes after each entry, so every error is written to disk
            // at once.
            _stream  = new System.IO.StreamWriter("CreamXStudioLog.log", true);
            _stream.WriteLine("ERROR : " + err.ToString());
            _stream.Close();
        }
    }
}
