using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Choice of an element and of the level to expand it to: the levels offered are the
    /// generations found below the chosen element in the element tree, and its leaf level.
    /// </summary>
    public class ExpandLevelViewModel : INotifyPropertyChanged
    {
        private readonly bool enableEmptyLevels;
        private ElementInfo selectedElement;
        private ExpandLevel selectedLevel;
        private bool excludeIntermediateGenerations;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandLevelViewModel"/> class for expanding
        /// the current element of a report.
        /// </summary>
        public ExpandLevelViewModel(
            IEnumerable<ElementInfo> elements,
            IReportElementNavigation elementNavigation,
            ElementInfo currentElement,
            int currentLevel,
            bool excludeIntermediateGenerations,
            string elementLabel,
            string levelLabel,
            bool autoSelectApiFriendlyName)
            : this(elements, null, elementNavigation, currentLevel, excludeIntermediateGenerations, elementLabel, levelLabel, autoSelectApiFriendlyName, false, false, false)
        {
            if (currentElement != null)
            {
                this.SelectedElement = this.Elements.FirstOrDefault(e => Equals(e.Id, currentElement.Id)) ?? this.SelectedElement;
            }

            this.SelectLevel(currentLevel);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandLevelViewModel"/> class.
        /// </summary>
        public ExpandLevelViewModel(
            IEnumerable<ElementInfo> elements,
            ElementInfo parentElement,
            IReportElementNavigation elementNavigation,
            int currentLevel,
            bool excludeIntermediateGenerations,
            string elementLabel,
            string levelLabel,
            bool autoSelectApiFriendlyName,
            bool _sortElementsAccordingToParent,
            bool enableQualifyingElementType,
            bool _enableEmptyLevels)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            IEnumerable<ElementInfo> shownElements = parentElement?.Node != null
                ? elements.Where(e => e.Node?.Parent == parentElement.Node)
                : elements;
            if (_sortElementsAccordingToParent)
            {
                shownElements = shownElements.OrderBy(e => e.SortOrder).ThenBy(e => e.SecondarySortOrder);
            }

            this.Elements = new ObservableCollection<ElementInfo>(shownElements);
            this.ElementNavigation = elementNavigation;
            this.ElementLabel = elementLabel;
            this.LevelLabel = levelLabel;
            this.EnableQualifyingElementType = enableQualifyingElementType;
            this.enableEmptyLevels = _enableEmptyLevels;
            this.excludeIntermediateGenerations = excludeIntermediateGenerations;

            // With a single element there is nothing to choose, and a caller that asks for it gets
            // the first element chosen for it.
            if (autoSelectApiFriendlyName || this.Elements.Count == 1)
            {
                this.SelectedElement = this.Elements.FirstOrDefault();
            }

            this.SelectLevel(currentLevel);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets the elements to choose from.</summary>
        public ObservableCollection<ElementInfo> Elements { get; }

        /// <summary>Gets the levels of the chosen element.</summary>
        public ObservableCollection<ExpandLevel> Levels { get; } = new ObservableCollection<ExpandLevel>();

        /// <summary>Gets the navigation of the data instance's elements.</summary>
        public IReportElementNavigation ElementNavigation { get; }

        public string ElementLabel { get; }

        public string LevelLabel { get; }

        /// <summary>Gets a value indicating whether an element type is chosen beside the element (view by).</summary>
        public bool EnableQualifyingElementType { get; }

        /// <summary>Gets or sets the chosen element.</summary>
        public ElementInfo SelectedElement
        {
            get => this.selectedElement;
            set
            {
                this.selectedElement = value;
                this.UpdateLevels();
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets the chosen level.</summary>
        public ExpandLevel SelectedLevel
        {
            get => this.selectedLevel;
            set
            {
                this.selectedLevel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether only the generation at the level is kept, without the ones between.</summary>
        public bool ExcludeIntermediateGenerations
        {
            get => this.excludeIntermediateGenerations;
            set
            {
                this.excludeIntermediateGenerations = value;
                this.OnPropertyChanged();
            }
        }

        private void SelectLevel(int level)
        {
            ExpandLevel match = this.Levels.FirstOrDefault(l => l.Level == level && l.HierarchyType == HierarchyType.ExpandToLevel);
            if (match != null)
            {
                this.SelectedLevel = match;
            }
        }

        private void UpdateLevels()
        {
            ExpandLevel previous = this.selectedLevel;
            this.Levels.Clear();

            int depth = GetDepth(this.selectedElement?.Node);
            for (int level = 1; level <= depth; level++)
            {
                this.Levels.Add(new ExpandLevel(level, HierarchyType.ExpandToLevel));
            }

            if (depth > 0)
            {
                this.Levels.Add(new ExpandLevel(depth, HierarchyType.ExpandToLeafLevel));
            }

            // The level chosen before is kept when the new element has it; otherwise the first
            // level is chosen, unless levels may stay empty.
            this.selectedLevel = this.Levels.FirstOrDefault(l => previous != null && l.Level == previous.Level && l.HierarchyType == previous.HierarchyType)
                                 ?? (this.enableEmptyLevels ? null : this.Levels.FirstOrDefault());
            this.OnPropertyChanged(nameof(this.SelectedLevel));
        }

        private static int GetDepth(IReportElementNode node)
        {
            if (node == null || !node.HasChildren)
            {
                return 0;
            }

            return 1 + node.Children.Select(GetDepth).DefaultIfEmpty(0).Max();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
