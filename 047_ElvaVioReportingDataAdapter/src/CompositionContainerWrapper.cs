using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.Linq;
using System.Reflection;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Wraps the MEF <see cref="CompositionContainer"/> and hides the fact that it is used in the discovery process.
    /// </summary>
    public sealed class CompositionContainerWrapper
    {
        /// <summary>
        /// The folder containing data adapters.
        /// </summary>
        private const string DataAdaptersFolder = "DataAdapters";

        /// <summary>
        /// The composition root types used to load the data adapters. If the value is null DataAdaptersFolder is used instead.
        /// </summary>
        private static IEnumerable<Type> compositionRootTypes;

        /// <summary>
        /// Gets the available data adapter mapped to the data adapter ID given.
        /// </summary>
        /// <param name="id">The data adapter ID.</param>
        /// <returns>The available data adapter found or created.</returns>
        public DataAdapter GetDataAdapter(int id)
        {
            try
            {
                // Get exports won't catch exceptions while trying to instante the data adapter, so we don't need to worry about wrapping exceptions thrown from here
                // One exception is getting the data adapter when there are multiple ones (e.g., MultipleDataAdapters), but that behavior is okay with MEF and would help find problematic code faster.
                return GetDataAdaptersInternal(
                    container =>
                    {
                        // Single throws when no export, or more than one export, carries this ID;
                        // that exception is not a ReflectionTypeLoadException, so it leaves this
                        // method unwrapped.
                        var dataAdapter = container
                            .GetExports<DataAdapter, IDataAdapterIdentity>()
                            .Single(d => d.Metadata.Id == id)
                            .Value;

                        // The adapter is instantiated here, inside the using blocks of the
                        // container, because the container is disposed as soon as this delegate
                        // returns.
                        return new[] { dataAdapter };
                    })
                    .Single();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The outer exception is logged first, because on its own it says little about
                // which types failed to load.
                Logger.LogException(e);

                if (e.LoaderExceptions != null)
                {
                    // Each loader exception is logged separately, since these name the actual
                    // missing or broken dependency.
                    foreach (var le in e.LoaderExceptions)
                    {
                        Logger.LogException(le, "LoaderException exception for ReflectionTypeLoadException: " + le.Message);
                    }
                }

                // The original exception is kept as the inner exception so that callers catching
                // DataAdapterException still reach the loader details.
                throw new DataAdapterException("An error occurred while loading a data adapter (ID: " + id.ToString(CultureInfo.InvariantCulture) + ").", e);
            }
        }

        /// <summary>
        /// Gets the available data adapters.
        /// </summary>
        /// <returns>The available data adapters found.</returns>
        public IEnumerable<DataAdapter> GetDataAdapters()
        {
            // Only ReflectionTypeLoadException is turned into a DataAdapterException; composition
            // or construction failures pass through unchanged.
            try
            {
                // Get exports won't catch exceptions while trying to instante the data adapter, so we don't need to worry about wrapping exceptions thrown from here
                // To avoid this issue, don't decorate data adapters with things like DefaultExportAttribute for ISettingsProvider objects
                return GetDataAdaptersInternal(
                    container =>
                        container
                            .GetExports<DataAdapter, IDataAdapterIdentity>()
                            .Select(d => d.Value)
                            .ToArray());
            }
            catch (ReflectionTypeLoadException e)
            {
                // The outer exception is logged before each loader exception, so the log shows the
                // failure first and then its causes.
                Logger.LogException(e);

                if (e.LoaderExceptions != null)
                {
                    foreach (var le in e.LoaderExceptions)
                    {
                        Logger.LogException(le, "LoaderException exception for ReflectionTypeLoadException:" + e);
                    }
                }

                // This is thrown even when some adapters could be loaded, because a single type
                // load failure aborts the whole enumeration.
                throw new DataAdapterException("No data adapters found..", e);
            }
        }

        /// <summary>
        /// Sets the composition root types the composition container will use.
        /// </summary>
        /// <param name="types">The composition root types.</param>
        public static void SetCompositionRootLoaderTypes(IEnumerable<Type> types)
        {
            // Null or empty input is rejected, so once set the list is never empty and the folder
            // catalog is never used again for the rest of the process.
            compositionRootTypes = Throw.IfNullOrEmpty(types, nameof(types));
        }

        /// <summary>
        /// Get objects using a composition container.
        /// </summary>
        /// <param name="containerAction">The action on the composition container.</param>
        /// <returns>The objects found or created.</returns>
        private static IEnumerable<DataAdapter> GetDataAdaptersInternal(Func<CompositionContainer, IEnumerable<DataAdapter>> containerAction)
        {
#pragma warning disable RS0030 // Do not used banned APIs
            // A null list means the root types were never set, so discovery falls back to scanning
            // the adapters folder.
            if (compositionRootTypes == null)
            {
                // The folder path is relative, so it resolves against the current working
                // directory of the process.
                return ExecuteOnDirectoryContainer(containerAction);
            }
            else
#pragma warning restore RS0030 // Do not used banned APIs
            {
                return ExecuteOnCompositionContainer(containerAction);
            }
        }

        /// <summary>
        /// Executes an action on a composition container built from a local folder.
        /// </summary>
        /// <param name="containerAction">The action to execute on the container.</param>
        /// <returns>The result of executing the action on the container.</returns>
        private static IEnumerable<DataAdapter> ExecuteOnDirectoryContainer(Func<CompositionContainer, IEnumerable<DataAdapter>> containerAction)
        {
            // The type on all of these should be the same as the exports and throw (in the debugger) if they are not.
            using (var catalog = new DirectoryCatalog(DataAdaptersFolder))
            using (var container = new CompositionContainer(catalog, false))
            {
                // The delegate's result must be fully materialized before it returns, because the
                // container and catalog are disposed right after; a lazy query would run against a
                // disposed container.
                return containerAction(container);
            }
        }

        /// <summary>
        /// Executes an action on a composition container built from the composition root types.
        /// </summary>
        /// <param name="containerAction">The action to execute on the container.</param>
        /// <returns>The result of executing the action on the container.</returns>
        private static IEnumerable<DataAdapter> ExecuteOnCompositionContainer(Func<CompositionContainer, IEnumerable<DataAdapter>> containerAction)
        {
            // The type on all of these should be the same as the exports and throw (in the debugger) if they are not.
            var catalogs = from a in compositionRootTypes.Select(t => t.Assembly).Distinct()
                           select new AssemblyCatalog(a);

            // Each root type's assembly is added once; adding the same assembly twice would
            // duplicate exports and make Single fail.
            using (var catalog = new AggregateCatalog(catalogs))
            using (var container = new CompositionContainer(catalog, false))
            {
                // The delegate's result must be fully materialized here, for the same reason as in
                // the folder case.
                return containerAction(container);
            }
        }
    }
}
