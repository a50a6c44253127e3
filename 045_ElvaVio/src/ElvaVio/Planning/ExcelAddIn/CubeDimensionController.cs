/*
 * Fills the task pane's dimension pickers from a planning response and rebuilds the active sheet's
 * id and name lookup tables. loadHeader, given XML or a deserialized response, loads the sheet
 * info and reads the axis ids from the sheet's view state. It then rebuilds three lookup
 * dictionaries and lists the dimensions on neither axis as pickers and available entries, followed
 * by the vertical and horizontal lists. The dimension collection and axis ids stay in fields, so
 * reloadCubeDimensionPanel can rebuild the pickers later without a new response.
 * addCubeDimensionsToStackPanel sorts the view state's selected members into the axis lists.
 */
using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.Planning.ExcelAddIn.Commands;
using ElvaVio.Planning.ExcelAddIn.TaskPane;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class CubeDimensionController
    {
        private ThisAddIn m_addIn;
        /// <summary>
        /// Ids of the vertical-axis dimensions in view-state order; the value is kept from one load
        /// to the next.
        /// </summary>
        private List<String> yDimIdList = new List<String>();
        /// <summary>
        /// Dimension collection from the last loadHeader that had a tree view, a view model and at
        /// least one dimension; null until then.
        /// </summary>
        private CubeDimensions previousCollection;
        /// <summary>
        /// Horizontal-axis dimension id, an empty string until a view state sets it.
        /// </summary>
        private String _xDimId = "";

        public CubeDimensionController(ThisAddIn m_AddIn)
        {
            m_addIn = m_AddIn;
        }

        /// <summary>
        /// Rebuilds the pickers from the collection kept by the last loadHeader. Before any header
        /// has loaded, yDimIdList is empty.
        /// </summary>
        public void reloadCubeDimensionPanel()
        {
            if (previousCollection != null)
            {
                m_addIn.TaskPaneManager.CurrentViewModel.ClearCubeDimensions();
                var verticalDimensionLookup = new HashSet<string>(yDimIdList);
                // A dimension gets a picker only when its invariant-culture id is on neither axis.
                // With x id "3" and y ids {"1","5"}, dimensions 1, 3 and 5 are skipped, and 2 and
                // 4 get pickers.
                foreach (var cubeDim in previousCollection.Dimensions.Where(
                    d => !verticalDimensionLookup.Contains(d.Id.ToString(CultureInfo.InvariantCulture)) && !_xDimId.Equals(d.Id.ToString(CultureInfo.InvariantCulture))))
                {
                    m_addIn.TaskPaneManager.CurrentViewModel.CreateCubeDimensionsTrees(cubeDim,
                    new SetSelectedCubeDimensionValueCommand(m_addIn, cubeDim));
                }

            }
            // This runs even when no collection has been kept, so the axis lists are still filled
            // from the view state.
            addCubeDimensionsToStackPanel();
        }

        public void loadHeader(String xml_S)
        {
            // The overload below rejects a null result with ArgumentNullException.
            var serializer = new XmlSerializer(typeof(ExcelPlanningResponse));
            ExcelPlanningResponse deserializedResponse;
            using (var stringReader = new System.IO.StringReader(xml_S))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                deserializedResponse = serializer.Deserialize(xmlReader) as ExcelPlanningResponse;
            }
            loadHeader(deserializedResponse);
        }

        public void loadHeader(ExcelPlanningResponse response)
        {
            if (response == null)
            {
                throw new System.ArgumentNullException("response");
            }

            ElvaVio.OfficeConnect.Planning.Sheets.AdaptiveAPI.LoadCubeSheetInfo(m_addIn.activeSheet, response);
            // When there is no view state, the axis ids left over from the previous load stay in
            // use. On a first load yDimIdList stays empty.
            if (m_addIn.activeSheet.CubeViewState != null)
            {
                _xDimId = m_addIn.activeSheet.CubeViewState.HorizontalAxisDimension;
                yDimIdList = m_addIn.activeSheet.CubeViewState.VerticalAxisDimensions.ToList();
            }
            // The three lookups are replaced, not cleared, so each load starts from empty tables.
            // A duplicate dimension name or id in the response makes Add throw ArgumentException.
            m_addIn.activeSheet.CubeDimensionNameToId = new Dictionary<String, String>();
            m_addIn.activeSheet.CubeDimensionIdToName = new Dictionary<String, String>();
            m_addIn.activeSheet.CubeDimensionValueIdToName = new Dictionary<String, Dictionary<String, String>>();
            APTreeView taskView = m_addIn.TaskPaneManager.CurrentTreeView;

            // Fill information for dimension picker
            if (response.Sheet.CubeDimensions != null)
            {
                var viewModel = m_addIn.TaskPaneManager.CurrentViewModel;
                if (taskView != null && viewModel != null)
                {
                    if (response.Sheet.CubeDimensions?.Dimensions.Count > 0)
                    {
                        // The axis filter is the same as in reloadCubeDimensionPanel. The
                        // collection is saved only when pickers were built, so a response with no
                        // dimensions keeps the earlier collection for reloads.
                        var verticalDims = new HashSet<string>(yDimIdList);
                        viewModel.ClearCubeDimensions();
                        foreach (var cubeDim in response.Sheet.CubeDimensions.Dimensions.Where(
                            d => !verticalDims.Contains(d.Id.ToString(CultureInfo.InvariantCulture)) && !_xDimId.Equals(d.Id.ToString(CultureInfo.InvariantCulture))))
                        {
                            viewModel.CreateCubeDimensionsTrees(cubeDim,
                            new SetSelectedCubeDimensionValueCommand(m_addIn, cubeDim));
                        }
                        previousCollection = response.Sheet.CubeDimensions;
                        // The same filtered dimensions are also listed by name as available, so
                        // the pickers and the available list match.
                        foreach (var cubeDim in response.Sheet.CubeDimensions.Dimensions.Where(
                            d => !verticalDims.Contains(d.Id.ToString(CultureInfo.InvariantCulture)) && !_xDimId.Equals(d.Id.ToString(CultureInfo.InvariantCulture))))
                        {
                            viewModel.AvailableDimensions.Add(new DimensionListInfo(cubeDim.Name));

                        }
                    }
                    // The vertical list's move buttons are disabled on every load that has a tree
                    // view and a view model, whether or not any dimensions arrived.
                    taskView.yAxisDimensionListmoveDown.IsEnabled = false;
                    taskView.yAxisDimensionListmoveUp.IsEnabled = false;

                }
                // The lookup tables are filled for every dimension, including those on an axis,
                // even when the pane has no view model.
                foreach (var dimension in response.Sheet.CubeDimensions.Dimensions)
                {
                    String id = dimension.Id.ToString(CultureInfo.InvariantCulture);
                    m_addIn.activeSheet.CubeDimensionNameToId.Add(dimension.Name, id);
                    m_addIn.activeSheet.CubeDimensionIdToName.Add(id, dimension.Name);
                    var idToName = new Dictionary<string, string>();
                    m_addIn.activeSheet.CubeDimensionValueIdToName.Add(id, idToName);
                    // A dimension with no values still gets an empty value map, so a lookup by its
                    // id always finds a dictionary.
                    if (dimension.CubeDimensionValues?.Any() == true)
                    {
                        LoadNameIdDictionaries(m_addIn, idToName, dimension.CubeDimensionValues);
                    }
                }

                // Populate current selected visible dimensions
                if (viewModel == null)
                {
                    // Without a view model the axis lists cannot be filled, but the lookup tables
                    // are already built by this point.
                    return;
                }
                foreach (var id in yDimIdList)
                {
                    String name;
                    // An id missing from the lookup leaves name null, and an entry with a null
                    // name is still added.
                    m_addIn.activeSheet.CubeDimensionIdToName.TryGetValue(id, out name);
                    viewModel.VerticalDimensions.Add(new DimensionListInfo(name));
                }
                // loading the horizontal dimension name from the x dim Id.
                m_addIn.activeSheet.CubeDimensionIdToName.TryGetValue(_xDimId, out String dimName);
                viewModel.HorizontalDimensions.Add(new DimensionListInfo(dimName));
            }
        }

        /// <summary>
        /// Sorts the selected members by axis: dimensions on neither axis go to the available list
        /// and the horizontal one to its own list. The vertical list follows the order of
        /// yDimIdList. With no active sheet nothing is added; with no CubeViewState only the
        /// vertical list is filled.
        /// </summary>
        public void addCubeDimensionsToStackPanel()
        {   
            if (m_addIn.activeSheet == null)
            {
                return;
            }
            // Members on neither axis go to the available list and the horizontal one to its own
            // list. Vertical members are skipped here because the loop below adds them in axis
            // order.
            if (m_addIn.activeSheet.CubeViewState?.SelectedMembers != null)
            foreach (var pair in m_addIn.activeSheet.CubeViewState.SelectedMembers)
            {
                String name;
                m_addIn.activeSheet.CubeDimensionIdToName.TryGetValue(pair.Key, out name);
                // The horizontal id is compared with current-culture rules, while the vertical
                // check uses the list's default equality.
                if (!yDimIdList.Contains(pair.Key) && !_xDimId.Equals(pair.Key, System.StringComparison.CurrentCulture))
                {
                    m_addIn.TaskPaneManager.CurrentViewModel.AvailableDimensions.Add(new DimensionListInfo(name));
                }
                else if (_xDimId.Equals(pair.Key, System.StringComparison.CurrentCulture))
                {
                    m_addIn.TaskPaneManager.CurrentViewModel.HorizontalDimensions.Add(new DimensionListInfo(name));
                }
            }

            foreach (var id in yDimIdList)
            {
                String name;
                m_addIn.activeSheet.CubeDimensionIdToName.TryGetValue(id, out name);
                m_addIn.TaskPaneManager.CurrentViewModel.VerticalDimensions.Add(new DimensionListInfo(name));
            }
        }

        /// <summary>
        /// Walks the value tree depth-first and flattens every nested value into one id-to-name map
        /// for the dimension. A value id that appears twice anywhere in the tree makes Add throw.
        /// </summary>
        static void LoadNameIdDictionaries(ThisAddIn m_addIn,
                Dictionary<String, String> idToName,
                IEnumerable<CubeDimensionValue> cubeDimensionValues)
        {
            foreach (var cubeDimensionValue in cubeDimensionValues)
            {
                idToName.Add(cubeDimensionValue.Id.ToString(CultureInfo.InvariantCulture), cubeDimensionValue.Name);
                if (cubeDimensionValue.CubeDimensionValues?.Any() == true)
                {
                    LoadNameIdDictionaries(m_addIn, idToName, cubeDimensionValue.CubeDimensionValues);
                }
            }
        }
    }
}
