/*
 * Settable header fields for a library object: its location, name, unique key, creation date, and
 * the modifier's username and modification time.
 */
using System;

namespace Jalvono.MAX.Common.DataModel.Base.Interfaces {
    public interface ILibraryObjectHeader {
        string ObjectRelativeLocation { get; set; }
        string ObjectName { get; set; }
        String ObjectUniqueKey { get; set; }
        DateTime DateCreated { get; set; }
        String ModifiedByUsername { get; set; }
        DateTime DateModified { get; set; }
    }
}
