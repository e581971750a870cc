/*
 * Keeps a random GUID as a salt in a hidden file under the common application data folder.
 * Serialize writes the GUID, Deserialize reads it back into SaltID, and DeleteSaltedFile removes
 * the file. Each method sets the file's attributes to Normal before touching it, and Serialize and
 * Deserialize set Hidden again afterward.
 */
using System;
using System.IO;

namespace SELRODEX.Kaluza.Core.KaluzaAInstallerHelper
{
    class SaltedInfo
    {
        const string SaltFilename = "SaltedHash.slt";

        private string _SaltID;
        public string SaltID
        {
            get { return _SaltID; }
        }

        private readonly string _ApplicationPath;

        /// <summary>
        /// Every instance starts with a fresh GUID, so SaltID matches the file only after Serialize
        /// or a successful Deserialize.
        /// </summary>
        public SaltedInfo()
        {
            _ApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Beckman Dorvinia\Kaluza Analysis\";
            _SaltID = Guid.NewGuid().ToString();
        }

        public void Serialize()
        {
            String fileName = Path.Combine(_ApplicationPath, SaltFilename);

            if (!Directory.Exists(_ApplicationPath))
            {
                Directory.CreateDirectory(_ApplicationPath);
            }

            // Set file Attribute as Normal
            if (File.Exists(fileName))
            {
                // SetAttributes replaces the whole attribute set, so this clears Hidden along with
                // any others.
                File.SetAttributes(fileName, FileAttributes.Normal);
            }


            // Layout: Int32 version 1, then the GUID as a length-prefixed string, 4 + 1 + 36 = 41
            // bytes. OpenOrCreate does not truncate, but each write from this method has that
            // length, so an earlier file from it is overwritten byte for byte.
            using (Stream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                var writer = new BinaryWriter(stream);
                int version = 1;
                writer.Write(version);
                writer.Write(_SaltID);
                writer.Flush();
                stream.Flush();
                stream.Close();
            }

            // Set Hidden Attribute.
            if (File.Exists(fileName))
            {
                File.SetAttributes(fileName, FileAttributes.Hidden);
            }
        }

        /// <summary>
        /// Any exception, including a missing file, returns false. An unknown version still returns
        /// true and leaves the fresh GUID in SaltID.
        /// </summary>
        public bool Deserialize()
        {
            try
            {
                var fileName = Path.Combine(_ApplicationPath, SaltFilename);

                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }

                using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var reader = new BinaryReader(stream);
                    int version = 0;
                    version = reader.ReadInt32();

                    switch (version)
                    {
                        case 1:
                            _SaltID = reader.ReadString();
                            break;
                    }

                    stream.Close();
                }

                // Set Hidden Attribute.
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Hidden);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void DeleteSaltedFile()
        {
            var fileName = Path.Combine(_ApplicationPath, SaltFilename);
            if (File.Exists(fileName))
            {
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
        }
    }
}
