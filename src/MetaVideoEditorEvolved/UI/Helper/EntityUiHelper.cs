/*
 * Maps a UI video element to an engine entity kind: movies map to Movie, and every other element
 * maps to Episode.
 */
using MetaVideoEditorEvolved.UI.Entity;

namespace MetaVideoEditorEvolved.UI.Helper
{
    public static class EntityUiHelper
    {
        public static mveEngine.Entity RetrieveEntityType(VideoMediaElement element)
        {
            return element is MovieMediaItem ? mveEngine.Entity.Movie : mveEngine.Entity.Episode;
        }
    }
}
