using System;
using System.IO;
using System.Windows.Forms;

namespace MBoxToPstConverter
{
    /// <summary>
    /// Start, and the settings that ConvertForm reads and writes
    /// </summary>
    public static class Program
    {
        public static string MESS = "Conversion completed.";
        public static string TypePST = string.Empty;
        public static string OutputType = string.Empty;
        public static string FolderPATH = string.Empty;
        public static bool isFolderType = false;
        public static bool isThunderbird = false;
        public static bool IsSaveAttachments = false;

        /// <summary>
        /// Takes the MBox, .eml and .emlx files, or one folder, from the command line, as the screen that
        /// chose them would hand them in: as Windows paths, every file under a folder.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            ConvertForm form = new ConvertForm();
            if (args.Length == 1 && Directory.Exists(args[0]))
            {
                isFolderType = true;
                FolderPATH = args[0].Replace("/", "\\").TrimEnd('\\');
                foreach (string file in Directory.GetFiles(FolderPATH, "*", SearchOption.AllDirectories))
                {
                    form.arr_Selected_Folders_Updated.Add(file.Replace("/", "\\"));
                }
            }
            else
            {
                foreach (string file in args)
                {
                    form.arr_Selected_Folders_Updated.Add(file.Replace("/", "\\"));
                }
            }
            Application.Run(form);
        }
    }
}
