/*
 * Holds one file or directory entry. A directory entry keeps its contents in Children, so a root
 * entry forms a tree.
 */
using System;
using System.Collections.Generic;

namespace Common.File.Service.Model
{
    public class EntryMetadata
    {
        public string ModifiedBy { get; set; }

        public DateTime UTCModifiedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime UTCCreateDate { get; set; }

        public string Name { get; set; }

        public Uri FullyQualified { get; set; }

        public string MimeType { get; set; }

        

        /// <summary>List of children if this node is a directory with children</summary>
        public IEnumerable<EntryMetadata> Children
        {
            get
            {
                return _children;
            }
            set
            {
                // The setter copies the given sequence into a new list, so later changes to the
                // caller's collection do not reach this entry. A null value throws.
                _children = new List<EntryMetadata>(value);
            }
        }

        /// <summary>
        /// Starts empty, so file entries return an empty Children rather than null.
        /// </summary>
        private List<EntryMetadata> _children = new List<EntryMetadata>();
    }
}
