using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel {
  /// <summary>
  /// Exposes a singleton instance that represents a repository of 
  /// IDocumentDefinition, ISheetDefinition and Part part factories.
  /// IDocumentDefinition, ISheetDefinition and Part export factories are wired up
  /// when the singleton instance is created.
  /// Note that the container of this repository is disposed when this singleton instance is disposed.
  ///   At that point any part factories exported by this singleton repository instance can&apos;t be used.
  /// </summary>
  internal sealed class ExportFactoryRepository : IDisposable {
    #region singleton
    // no need for locking for write-once static instance.
    static readonly Lazy<ExportFactoryRepository> instance =
        new Lazy<ExportFactoryRepository>(
            valueFactory: () => new ExportFactoryRepository(new ConfigurationManagerSettingsProvider()));

    public static ExportFactoryRepository Instance =>
      // Lazy.Value is thread safe - http://msdn.microsoft.com/en-us/library/dd997286(v=vs.110).aspx.
      // calling Lazy.Value will automatically block the threads until the factory method runs on an arbitrary thread.
      instance.Value;
    #endregion singleton

    /// <summary>
    /// Any exception thrown here is cached by the Lazy, so every later read of Instance rethrows it
    /// rather than retrying.
    /// </summary>
    private ExportFactoryRepository(ISettingsProvider settingsProvider) {
      var documentModelAssemblyList = settingsProvider.GetValue(DocumentModelsAssembliesConfigKey);
      if (String.IsNullOrEmpty(documentModelAssemblyList)) {
        throw new InvalidOperationException($"Configuration not found - {DocumentModelsAssembliesConfigKey}.");
      }
      // Each comma-separated entry is a file search pattern under the application base directory,
      // so "A.dll,B*.dll" yields two catalogs. Entries are not trimmed.
      var directoryCatalogs = from s in documentModelAssemblyList.Split(Delimiter.ToCharArray())
                              select new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, s);

      // https://msdn.microsoft.com/en-us/library/dd460648(v=vs.110).aspx
      this.catalog = new AggregateCatalog(directoryCatalogs);
      {
        this.container = new CompositionContainer(catalog);
        CompositionBatch batch = new CompositionBatch();
        // Adding this instance as a part is what fills the ImportMany properties below. Without it
        // they stay null.
        batch.AddPart(this);
        this.container.Compose(batch);
      }
    }

    const string DocumentModelsAssembliesConfigKey = "DocumentModelAssemblies";
    const string Delimiter = ",";

    /// <summary>
    /// Each export must use SerializationNameAttribute with the same contract type, so that its
    /// metadata exposes ISerializationName. If nothing matches, the collection is empty rather than
    /// null.
    /// </summary>
    [ImportMany(typeof(IDocumentDefinition))]
    public IEnumerable<ExportFactory<IDocumentDefinition, ISerializationName>> DocumentDefinitionFactories { get; private set; }

    [ImportMany(typeof(ISheetDefinition))]
    public IEnumerable<ExportFactory<ISheetDefinition, ISerializationName>> SheetDefinitionFactories { get; private set; }

    [ImportMany(typeof(Part))]
    public IEnumerable<ExportFactory<Part, ISerializationName>> PartFactories { get; private set; }

    #region IDisposable
    readonly object lockObject = new object();
    bool isDisposed;
    readonly CompositionContainer container;
    readonly AggregateCatalog catalog;

    ~ExportFactoryRepository() {
      Dispose(disposing: false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing) {
      // The finalizer path does nothing, so the container is released only by an explicit Dispose.
      // The unlocked check is a fast exit and is repeated inside the lock.
      if (!disposing || isDisposed) {
        return;
      }

      lock (lockObject) {
        if (!isDisposed) { // ensure we dispose only once.
          // container disposes any part factories - thus invalidating any parts created by those factories.
          this.container?.Dispose();
          this.catalog?.Dispose();
          this.isDisposed = true;
        }
      }
    }
    #endregion IDisposable
  }
}
