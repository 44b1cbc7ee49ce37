/*
 * Works out where a file lives under a base directory that may be split into year and month
 * subfolders, and records whether it exists. The constructor sets the state and calls Split at
 * once. Callers then read FullName and FileExists, and may call Delete.
 */
namespace SharedUtils
{
    using System;
    using System.IO;

    public class SplitDirUtils : BaseUtils
    {
        public SplitDirUtils(string filename, string dirname, bool separarPorDir)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("SPLITDIR"))
            {
                this.FileExists = false;
                this.FullName = string.Empty;
                this.DirName = dirname;
                // The current local time picks the year and month folders, so the same file name
                // can resolve to different folders in different months.
                this.Date = DateTime.Now;
                this.SepararPorDir = separarPorDir;
                this.FileName = filename;
                this.Split();
            }
        }

        public bool FileExists { get; set; }

        public string DirName { get; set; }

        public DateTime Date { get; set; }

        public string FullName { get; set; }

        public bool SepararPorDir { get; set; }

        public string FileName { get; set; }

        private void Split()
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("SPLITDIR"))
            {
                // An empty name stops resolution, leaving FullName empty and FileExists false.
                if (string.IsNullOrEmpty(this.FileName))
                {
                    this.FileName = string.Empty; return;
                }
                var dirNomeAno = Path.Combine(this.DirName, this.Date.Year.ToString());
                // Month numbers are not zero-padded, so March becomes folder "3" under the year
                // folder.
                var dirNomeMes = Path.Combine(dirNomeAno, this.Date.Month.ToString()); 
                // The flat location is tried first with the name as given. Only when that file is
                // missing and splitting is on are the year folder and then the month folder tried.
                this.FullName = Path.Combine(this.DirName, this.FileName);
                this.FileExists = File.Exists(this.FullName);
                Log.Debug(string.Format("SPLITDIR Filename: {0} no Path: {1}", this.FileName, this.DirName));
                if (this.SepararPorDir)
                {                
                    if (this.FileExists == false)
                    {
                        // Any directory part of the name is dropped before the subfolder lookups.
                        var filename = Path.GetFileName(this.FileName);
                        if (filename != null)
                        {
                            
                            CreateDirIfNotExist(dirNomeAno);
                            
                            this.FullName = Path.Combine(dirNomeAno, filename);
                            this.FileExists = File.Exists(this.FullName);
                            if (this.FileExists == false)
                            {
                                // Both folders are created even when nothing is found. FullName
                                // then ends at the month path, which gives a new file its place.
                                CreateDirIfNotExist(dirNomeMes);
                                this.FullName = Path.Combine(dirNomeMes, filename);
                                this.FileExists = File.Exists(this.FullName);
                            }
                        }
                    }
                }
            }
        }

        private static void CreateDirIfNotExist(string dirNome)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("SPLITDIR"))
            {
                if (!Directory.Exists(dirNome)) Directory.CreateDirectory(dirNome);
            } 
        }

        public void Delete()
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("DELETE_ARQUIVO"))
            {
                // Deletes whatever FullName points to and marks it absent. With an empty FullName,
                // File.Delete throws ArgumentException.
                File.Delete(this.FullName);
                this.FileExists = false;
            } 
        }
    }
}
