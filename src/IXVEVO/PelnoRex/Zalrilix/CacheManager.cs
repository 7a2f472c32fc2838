/*
 * Saves one object per file name to the per-user, per-assembly isolated store with
 * BinaryFormatter, and reads it back. Reads use a shared binder so type names resolve against the
 * executing assembly. A missing file or a failed deserialization yields null instead of an
 * exception.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;
using System.IO;
using System.Reflection;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public static class CacheManager
    {
        /// <summary>
        /// Built once and shared by every read; it searches only the assembly containing this
        /// class.
        /// </summary>
        static private AssemblySerializationBinder binder = new AssemblySerializationBinder(new Assembly[] { Assembly.GetExecutingAssembly() });

        public static void SerializeObject(object o, String path)
        {
            // only serialize a non-null object
            if (o != null)
            {
                // Directory parts are dropped, so "a/x.bin" and "b/x.bin" both map to x.bin, and
                // FileMode.Create below overwrites whatever was stored under that name.
                String _filename = Path.GetFileName(path);

                // Open isolated storage.
                IsolatedStorageFile _feed_storage = IsolatedStorageFile.GetUserStoreForAssembly();

                // Serialize the object to isolated storage.
                using (IsolatedStorageFileStream _stream = new IsolatedStorageFileStream(_filename, FileMode.Create, FileAccess.Write, _feed_storage))
                {
                    // Serialize the object.
                    BinaryFormatter _serializer = new BinaryFormatter();

                    // A null object writes nothing, so an earlier file with this name is kept.
                    _serializer.Serialize(_stream, o);
                }

                // Close isolated storage.
                _feed_storage.Close();
            }
        }

        public static Object DeserializeObject(String path)
        {
            Object _result = null;
            String _filename = System.IO.Path.GetFileName(path);

            // Open isolated storage.
            IsolatedStorageFile _feed_storage = IsolatedStorageFile.GetUserStoreForAssembly();

            // Deserialize the object from isolated storage.
            try
            {
                using (IsolatedStorageFileStream _stream = new IsolatedStorageFileStream(_filename, FileMode.Open, FileAccess.Read, _feed_storage))
                {
                    BinaryFormatter _serializer = new BinaryFormatter();
                    _serializer.Binder = binder;
                    // Any exception from opening or deserializing is swallowed by the empty catch,
                    // leaving _result null.
                    _result = _serializer.Deserialize(_stream);
                }
            }
            catch
            {
            }

            // Close isolated storage.
            _feed_storage.Close();
            // Null means either nothing was stored under this name or reading failed; callers
            // can't tell which.
            return _result;
        }
    }
}
