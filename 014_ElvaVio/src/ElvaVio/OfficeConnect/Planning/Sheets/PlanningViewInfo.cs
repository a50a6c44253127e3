/*
 * Wraps a planning view id, with equality and hash code based only on Id.
 */
using System;
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
  public class PlanningViewInfo : IEquatable<PlanningViewInfo>
  {
    public int Id { get; }

    public PlanningViewInfo(int id)
    {
      this.Id = id;
    }

    public bool Equals(PlanningViewInfo other)
    {
      // == is a reference check here that short-cuts the same instance before the ids are
      // compared.
      return other != null && (this == other || (this.Id == other.Id));
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as PlanningViewInfo);
    }

    public override int GetHashCode()
    {
      return this.Id.GetHashCode();
    }
  }
}
