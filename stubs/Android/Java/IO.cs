// Stand-in of Java.IO: File (a path on the device folder, handed to System.IO) and FileNotFoundException.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name)) { }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool Mkdirs() { if (Directory.Exists(Path)) return false; Directory.CreateDirectory(Path); return true; }
        /// <summary>
        /// True whenever the path exists here; Java's canWrite also checks write permission.
        /// </summary>
        public bool CanWrite() => Directory.Exists(Path) || System.IO.File.Exists(Path);
        public override string ToString() => Path;
    }

    public class FileNotFoundException : Java.Lang.Exception
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
