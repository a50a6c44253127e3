/*
 * Records an orphaned item: its cached folio content, the region and start position it came from,
 * its section name, and a user string and date. Clone runs the copy constructor, which copies the
 * cache through Utilities.CloneObject and builds a new RegionKey. Equals compares every property,
 * using Utilities.CheckEquals for the region and the cache.
 */
using System;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
  [Serializable]
  public class OrphanedItem : ICloneable
  {
    public OrphanedItem()
    {
    }

    public OrphanedItem(OrphanedItem copy)
    {
      MyNuggetFolioCache = Utilities.CloneObject(copy.MyNuggetFolioCache);
      OrphanedDate = copy.OrphanedDate;
      OrphaningUser = copy.OrphaningUser;
      OriginalStartPosition = copy.OriginalStartPosition;
      // A null region stays null; otherwise a new RegionKey instance is built from it, so the copy
      // doesn't hold the same region object.
      OriginalRegion = copy.OriginalRegion != null ? new RegionKey(copy.OriginalRegion) : null;
      SectionName = copy.SectionName;
    }

    public DocumentNuggetFolioCache MyNuggetFolioCache { get; set; }
    
    public RegionKey OriginalRegion { get; set; }
    
    public DateTime OrphanedDate { get; set; }
    
    public string OrphaningUser { get; set; }
    
    public int OriginalStartPosition { get; set; }
    
    public string SectionName { get; set; }

    #region ICloneable Members

    public object Clone()
    {
      return new OrphanedItem(this);
    }  
    #endregion

    public override int GetHashCode() 
    {
      return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      OrphanedItem copy = obj as OrphanedItem;

      if (copy == null)
        return false;

      if (!string.Equals(OrphaningUser, copy.OrphaningUser))
        return false;
      if (OriginalStartPosition != copy.OriginalStartPosition)
        return false;
      if (OrphanedDate != copy.OrphanedDate)
        return false;
      if (SectionName != copy.SectionName)
        return false;
      if (!Utilities.CheckEquals(OriginalRegion, copy.OriginalRegion))
        return false;
      if (!Utilities.CheckEquals(MyNuggetFolioCache, copy.MyNuggetFolioCache))
        return false;

      return true;
    }
  }
}
