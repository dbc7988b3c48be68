/*
 * Holds one target folder name and the file paths to move into it.
 */
using System.Collections.Generic;

namespace MetaVideoEditorEvolved.Entity
{
    public class CreateMediaFolderItem
    {
        public string FolderName { get; set; }

        public List<string> Files { get; set; }
    }
}
