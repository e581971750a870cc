using System;
using System.IO;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels
{
    static class FileChecker
    {
        /// <summary>
        /// this function is used to check whether the file is already existed.
        /// </summary>
        /// <param name="fileToSave">the file fullname</param>
        /// <returns></returns>
        public static string GetAvailableNameIfThereExistsSameFile(string fileToSave)
        {
            // Numbers the name until it is free, for example "a.txt", then "a(1).txt", then
            // "a(2).txt". The name is only free at the time of the check, and a file can still
            // appear before it is written.
            var file = fileToSave.Trim();

            //the path name
            string filename = Path.GetFileName(file);
            // This keeps the folder part, including the trailing separator, so the rebuilt name
            // joins with no extra separator.
            string folder = file.Substring(0, file.Length - filename.Length);

            string pureFileNameNoExt = Path.GetFileNameWithoutExtension(file);
            string ext = Path.GetExtension(file);
            int i = 0;
            while (File.Exists(file))
            {
                //the file name existed, then need to add an (x) after the file name to make is "available"
                file = string.Format("{0}{1}({2}){3}", folder, pureFileNameNoExt, ++i, ext);
            }

            return file;
        }
    }
}
