/*
 * Declares plain value structs in several namespaces: a line range of text in a file, a tag entry,
 * a key-value pair and a title with flags. TagEntry uses TagType for its kind and NamePair for its
 * location.
 */
using CIntellisenseNS.CTags;

namespace SourceLocations
{
    internal struct SourceRange
    {
        public string FilePath;
        public string Text;
        public int StartLine;
        public int EndLine;
    }
}
namespace TagEntries
{
    using FileStates;
    using SourceLocations;
    using Pairs;

    internal struct TagEntry
    {
        public string Name;
        public string Signature;
        public string Scope;

        /// <summary>
        /// A default TagEntry gets Class here (value zero), not InvalidValue.
        /// </summary>
        public TagType Kind;
        public int Line;
        public NamePair Location;
    }
}

namespace Pairs
{
    internal struct NamePair
    {
        public string Key;
        public string Value;
    }
}
    namespace FileStates
    {
        internal struct FileState
        {
            public string Title;
            public string Description;
            public bool IsActive;
            public bool IsHidden;
        }
    }
