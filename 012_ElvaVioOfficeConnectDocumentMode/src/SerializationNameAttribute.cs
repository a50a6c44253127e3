using System;
using System.ComponentModel.Composition;

namespace ElvaVio.OfficeConnect.DocumentModel {
  /// <summary>
  /// Ensures that any class being exported is uniquely identifiable.
  /// This is required to persist to and hydrate from native XML serialization.
  /// Main usage scenario: IDocumentDefinition, ISheetDefinition and any classes inheriting from Part.
  /// </summary>
  [MetadataAttribute]
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public sealed class SerializationNameAttribute : ExportAttribute, ISerializationName {
    /// <summary>
    /// MetadataAttribute turns this property into export metadata keyed "Name", which is read
    /// through ISerializationName.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Initializes a new instance of the type.
    /// </summary>
    /// <param name="name">The type name to use when exporting.</param>
    /// <param name="contractType">The type of the exported object.</param>
    public SerializationNameAttribute(string name, Type contractType) : base(contractType) {
      // AllowMultiple is false, so a class carries exactly one name.
      this.Name = name;
    }
  }
}
