/*
 * Groups loose video files in one folder with their same-named companion files and moves each
 * group into its own subfolder. GetMediaFolder proposes the groups, and CreateMediaFolder carries
 * out the move for one group.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetaVideoEditorEvolved.Entity;
using mveEngine;

namespace MetaVideoEditorEvolved.Helper
{
    public class CreateMediaFolderHelper
    {
        private readonly string path;

        public CreateMediaFolderHelper(string path)
        {
            this.path = path;
        }

        public List<CreateMediaFolderItem> GetMediaFolder()
        {
            // Only files directly in the folder count. For "Film.mkv" with "Film.nfo" beside it,
            // the group is folder "Film" holding both files, because the pattern is the base name
            // plus ".*".
            return FileUtil.GetVideoFiles(this.path).Select(video => new CreateMediaFolderItem
                {
                    FolderName = Path.GetFileNameWithoutExtension(video),
                    Files = Directory.GetFiles(this.path, Path.GetFileNameWithoutExtension(video) + ".*").ToList()
                }).ToList();
        }

        public void CreateMediaFolder(CreateMediaFolderItem item)
        {
            // CreateDirectory succeeds when the folder already exists. File.Move throws if the
            // target file exists, and any files moved before that stay moved.
            var folder = Directory.CreateDirectory(Path.Combine(this.path, item.FolderName)).FullName;
            foreach (var file in item.Files)
            {
                File.Move(file, Path.Combine(folder, Path.GetFileName(file)));
            }
        }
    }
}
