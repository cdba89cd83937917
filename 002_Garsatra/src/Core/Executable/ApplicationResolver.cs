/*
 * Loads Garsatra.Library.dll from the application's base directory, returning null rather than
 * throwing when the file is absent.
 */
using System;
using System.IO;
using System.Reflection;

namespace Core.Executable
{
    public static class ApplicationResolver
    {
        private const string LibraryName = "Garsatra.Library.dll";

        public static Assembly GetLibraryAssembly()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LibraryName);
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
