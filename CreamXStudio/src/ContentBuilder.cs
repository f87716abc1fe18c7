using System.Collections.Generic;
using Microsoft.Build.BuildEngine;

namespace CreamXStudio
{
    /// <summary>
    /// Builds content project files through MSBuild, with an ErrorLogger registered to keep their
    /// errors.
    /// </summary>
    public class ContentBuilder
    {
        Engine engine = new Engine();
        ErrorLogger errorLogger = new ErrorLogger();

        public ContentBuilder()
        {
            engine.RegisterLogger(errorLogger);
        }

        /// <summary>
        /// Returns the error messages of this build alone; an empty list means it succeeded.
        /// </summary>
        public List<string> Build(string projectFile)
        {
            errorLogger.Errors.Clear();
            engine.BuildProjectFile(projectFile);
            return new List<string>(errorLogger.Errors);
        }
    }
}
