// Stand-in for Aspose.Email's PersonalStorage and FolderInfo (Aspose.Email is commercial and not to be had
// here, and no served package writes Outlook's PST format). The .pst file is a zip archive: its folders are
// the PST folders and its entries are their messages as .eml files.
using System;
using System.IO;
using System.IO.Compression;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        private ZipArchive archive;

        private PersonalStorage(string path, FileMode mode)
        {
            archive = new ZipArchive(File.Open(path, mode), ZipArchiveMode.Update);
            RootFolder = new FolderInfo(archive, string.Empty);
        }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            return new PersonalStorage(path, FileMode.Create);
        }

        public static PersonalStorage FromFile(string path, bool writable)
        {
            return new PersonalStorage(path, FileMode.Open);
        }

        public FolderInfo RootFolder { get; private set; }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    public class FolderInfo
    {
        private ZipArchive archive;
        private string path;

        internal FolderInfo(ZipArchive archive, string path)
        {
            this.archive = archive;
            this.path = path;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return archive.GetEntry(path + name + "/") == null ? null : new FolderInfo(archive, path + name + "/");
        }

        public FolderInfo AddSubFolder(string name)
        {
            archive.CreateEntry(path + name + "/");
            return new FolderInfo(archive, path + name + "/");
        }

        /// <summary>
        /// Stores the message as an .eml entry, numbered by the archive's entry count so that no name repeats.
        /// </summary>
        public void AddMessage(MapiMessage message)
        {
            using (Stream entry = archive.CreateEntry(path + archive.Entries.Count + ".eml").Open())
            {
                message.Message.Message.WriteTo(entry);
            }
        }
    }
}
