/*
 * Copies every manifest resource of an assembly into a file in the given folder, naming each file
 * after its resource name with the strip text removed.
 */
using System;
using System.Reflection;
using System.IO;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class AppResources
    {
        public static void Extract(Assembly assembly, string path, string strip) 
        {
            foreach (var resourceName in assembly.GetManifestResourceNames())
            {
                // strip out the unnecessary resource folder path and keep the rest in the file name string
                // This way the original long filenames are preserved.
                var resourceFileName = resourceName.Replace(strip, ""); 
                // Replace removes every occurrence of strip, not only a leading one, so
                // 'App.Res.a.txt' with strip 'App.Res.' becomes 'a.txt'. CreateNew throws an
                // IOException if the file already exists, which ends the whole extraction and
                // leaves any remaining resources unwritten.
                using (System.IO.FileStream o = new FileStream(Path.Combine(path, resourceFileName), FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (System.IO.BinaryWriter w = new BinaryWriter(o))
                using (System.IO.Stream s = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader r = new StreamReader(s))
                {
                    Byte[] buffer;
                    Int32 bytesRead;
                    // Copies in 4096-byte chunks until Read returns 0 at the end of the stream.
                    while (true)
                    {
                        buffer = new Byte[4096];
                        bytesRead = s.Read(buffer, 0, buffer.Length);
                        if (bytesRead <= 0)
                            break;
                        w.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
    }
}
