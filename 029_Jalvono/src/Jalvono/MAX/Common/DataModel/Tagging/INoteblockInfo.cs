/*
 * A cloneable note block value, which redeclares Equals and adds a separate MarkupEquals
 * comparison.
 */
using System;

namespace Jalvono.MAX.Common.DataModel.Tagging {
    public interface INoteblockInfo : ICloneable {
        String Value { get; set; }

        new Boolean Equals( Object other );
        Boolean MarkupEquals( INoteblockInfo other );
    }
}
