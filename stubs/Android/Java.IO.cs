// Stand-in for Java.IO: files are plain paths on this machine; DataOutputStream writes to the wrapped stream.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// This is always a slash, though the constructors join parts with Path.Combine and so use
        /// the host's own separator. Java's File.separator is the platform's.
        /// </summary>
        public static readonly string Separator = "/";

        private readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        public File(string parent, string child)
        {
            _path = System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child)
            : this(parent.Path, child)
        {
        }

        public string Path
        {
            get { return _path; }
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(_path); }
        }

        public string CanonicalPath
        {
            // This is the same as AbsolutePath, so symbolic links are not resolved, unlike Java's
            // canonical path.
            get { return System.IO.Path.GetFullPath(_path); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(_path); }
        }

        public string Parent
        {
            get { return System.IO.Path.GetDirectoryName(AbsolutePath); }
        }

        public bool IsDirectory
        {
            get { return Directory.Exists(_path); }
        }

        public bool IsFile
        {
            get { return System.IO.File.Exists(_path); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(_path) || Directory.Exists(_path);
        }

        public bool Mkdirs()
        {
            if (Directory.Exists(_path))
            {
                return false;
            }

            // If the directory can't be created, .NET throws, whereas Java's mkdirs returns false.
            Directory.CreateDirectory(_path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(_path))
            {
                System.IO.File.Delete(_path);
                return true;
            }

            if (Directory.Exists(_path) && Directory.GetFileSystemEntries(_path).Length == 0)
            {
                Directory.Delete(_path);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The file is removed when the host process exits.
        /// </summary>
        public void DeleteOnExit()
        {
            string path = AbsolutePath;
            System.AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            };
        }

        public long Length()
        {
            return System.IO.File.Exists(_path) ? new FileInfo(_path).Length : 0;
        }

        public File[] ListFiles()
        {
            if (!Directory.Exists(_path))
            {
                return null;
            }

            string[] entries = Directory.GetFileSystemEntries(_path);
            File[] result = new File[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                result[i] = new File(entries[i]);
            }

            return result;
        }

        public override string ToString()
        {
            return _path;
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message)
            : base(message)
        {
        }

        public IOException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class DataOutputStream : Java.Lang.Object
    {
        private readonly Stream _stream;

        public DataOutputStream(Stream stream)
        {
            _stream = stream;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Like Java, writes the low byte of each char.
        /// </summary>
        public void WriteBytes(string value)
        {
            byte[] bytes = new byte[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                bytes[i] = (byte)value[i];
            }

            _stream.Write(bytes, 0, bytes.Length);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        public void Close()
        {
            _stream.Dispose();
        }
    }
}
