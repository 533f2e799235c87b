/*
 * Pairs one source file's name and text with the list of header files it includes.
 */
using System;
using System.Collections.Generic;

namespace CIntellisenseNS.CTags
{
    public struct CFileContent
    {
        public String FileName;
        public string FileText;
    }
    public struct CSourceStruct
    {
        public CFileContent SourceFile;
        /// <summary>
        /// A List is a reference type, so copies of a CSourceStruct share the same list.
        /// </summary>
        public System.Collections.Generic.List<CFileContent> IncHeadFiles;
    }
}
