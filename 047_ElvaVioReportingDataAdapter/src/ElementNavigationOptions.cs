/*
 * Describes how many levels to walk through an element hierarchy, in which direction, and whether
 * intermediate elements are excluded. Shared presets cover the common walks.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ElementNavigationOptions
    {
        public int NavigationLevel { get; }
        public NavigationDirection Direction { get; }
        public bool ExcludeIntermediateElements { get; }

        public ElementNavigationOptions(int level, NavigationDirection direction)
        {
            // Level passes through IfNegativeOrZero, so 1 is the smallest depth. The presets use
            // int.MaxValue as the deepest walk.
            NavigationLevel = Throw.IfNegativeOrZero(level, nameof(level));
            Direction = direction;
        }

        /// <summary>
        /// The two-argument constructor leaves ExcludeIntermediateElements false.
        /// </summary>
        public ElementNavigationOptions(int level, NavigationDirection direction, bool excludeIntermediateElements)
            : this(level, direction)
        {
            ExcludeIntermediateElements = excludeIntermediateElements;
        }

        /// <summary>
        /// Presets are single shared instances; their properties are get-only, so sharing cannot
        /// leak changes between callers.
        /// </summary>
        public static ElementNavigationOptions Children { get; } = new ElementNavigationOptions(1, NavigationDirection.TowardDescendant);

        public static ElementNavigationOptions Descendants { get; } = new ElementNavigationOptions(int.MaxValue, NavigationDirection.TowardDescendant);

        /// <summary>
        /// Leaves and Root differ from Descendants and Ancestors only by excluding intermediate
        /// elements.
        /// </summary>
        public static ElementNavigationOptions Leaves { get; } = new ElementNavigationOptions(int.MaxValue, NavigationDirection.TowardDescendant, excludeIntermediateElements: true);

        public static ElementNavigationOptions Parent { get; } = new ElementNavigationOptions(1, NavigationDirection.TowardAncestor);

        public static ElementNavigationOptions Root { get; } = new ElementNavigationOptions(int.MaxValue, NavigationDirection.TowardAncestor, excludeIntermediateElements: true);

        public static ElementNavigationOptions Ancestors { get; } = new ElementNavigationOptions(int.MaxValue, NavigationDirection.TowardAncestor);
    }
}
