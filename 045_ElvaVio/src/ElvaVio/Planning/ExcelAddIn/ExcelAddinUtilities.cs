using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using SheetBeans;
using CubeSheetBeans;

namespace ElvaVio.Planning.ExcelAddIn
{
    static class ExcelAddinUtilities
    {
        public const string AdaptiveDataRangeName = "AdaptiveDataRange";
        public const string AdaptiveDataWithAccountsRangeName = "AdaptiveDataRangeWithAccounts";
        public const string AdaptiveHeaderRangeName = "AdaptiveHeaderRange";
        private const string CdataStartTag = "<sheet><![CDATA[";
        private static string CdataEndTag = "]]></sheet>";

        // Returns the main data range of the sheet or null if the name is not defined
        public static Range GetAdaptiveDataRange(Worksheet sheet)
        {
            return RangeFor(sheet, ExcelAddinUtilities.AdaptiveDataRangeName);
        }

        // Range may not be present, in which case null is returned
        public static Range GetAdaptiveDataRangeWithAccounts(this Worksheet sheet)
        {
            return RangeFor(sheet, ExcelAddinUtilities.AdaptiveDataWithAccountsRangeName);
        }

        // May not be present, in which case null is returned
        public static Range GetAdaptiveHeaderRange(Worksheet sheet)
        {
            return RangeFor(sheet, ExcelAddinUtilities.AdaptiveHeaderRangeName);
        }

        public static Range RangeFor(Worksheet sheet, string name)
        {
            return (nameExists(sheet, name)) ? sheet.Range[name] : null;
        }

        /// <summary>
        /// Cells are visited row by row. The callback returns true to stop early.
        /// </summary>
        public static void rangeForEach(Range range, Func<int,int, Range, bool> mapFunc)
        {
            bool done = false;
            foreach (Range cell in range.Cells)
            {
                done = mapFunc(cell.Row, cell.Column, cell);
                if (done)
                {
                    return;
                }
            }
        }

        public static void ProtectUnprotectSheet(Worksheet sheet, bool protect)
        {
            if (protect)
            {
                // The positional true values follow Protect's parameter order. EnableOutlining is
                // set after protecting so that the grouping buttons keep working on the protected
                // sheet.
                sheet.Protect(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, true, true, true, true, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, true, System.Type.Missing );
                sheet.EnableOutlining = true;
            }
            else
            {
                sheet.Unprotect(System.Type.Missing);
            }
        }

        // Group the named rows
        public static void groupRange(Worksheet sheet, string range)
        {
            Range r = sheet.get_Range(range);
            r.Group();
        }

        // Ungroup the named range rows
        public static void unGroupRange(Worksheet sheet, string range)
        {
            Range r = sheet.get_Range(range);
            r.Ungroup();
        }


        /// <summary>
        /// Returns the installed Excel version that is running the OfficeConnect add-in.
        /// </summary>
        internal static ExcelVersion GetExcelVersion()
        {
            string version = Globals.ThisAddIn.Application.Version;
            ExcelVersion resultVersion;

            if (!string.IsNullOrEmpty(version))
            {
                // Version throws on a string it cannot parse. The null check after it never fails.
                var v = new System.Version(version);
                if (v != null)
                {
                    if (v.Major < 14) // add in supports only from 2010
                        resultVersion = ExcelVersion.Unknown;
                    else
                    {
                        switch (v.Major)
                        {
                            case 14: // 2010
                                resultVersion = ExcelVersion.Excel2010;
                                break;
                            case 15: // 2013
                                resultVersion = ExcelVersion.Excel2013;
                                break;
                            case 16: // 2016 (Office365 / Office2019)
                                resultVersion = ExcelVersion.Excel2016;
                                break;
                            default: // use this for future versions
                                resultVersion = ExcelVersion.LaterVersion;
                                break;
                        }
                    }
                }
                else
                {
                    resultVersion = ExcelVersion.Unknown;
                }
            }
            else
            {
                resultVersion = ExcelVersion.Unknown;
            }
            return resultVersion;
        }


        /// <summary>
        /// Returns 0 for an unknown version or a null window, and 1 for Excel 2010. Otherwise the
        /// window handle serves as the ID.
        /// </summary>
        public static int GetWindowId(Window window)
        {
            switch (GetExcelVersion())
            {
                case ExcelVersion.Unknown:
                    return 0;
                case ExcelVersion.Excel2010:
                    // Context Windows are not supported below this version
                    return 1;
                default:
                    if (window == null)
                        return 0;
                    else
                        return window.Hwnd;
            }
        }


        // Handle column grouping for Time Horizon sheets
        public static void GroupTimeHorizon(Worksheet sheet, int columnOffset, bool group)
        {
            Range firstCell = null;
            Range lastCell = null;
            Range groupRange = null;

            // Support balance sheets with three offsets for the column position of each +/- grouping pair

            for (int i = 3; i < 96; i++)
            {
                // This fires for i = 3, 7, 11, ... 95. Each group spans three columns ending at
                // column i + offset + i/16. For example, with offset 0 and i = 19, the last column
                // is 20 and the group is columns 18 to 20.
                if (i % 4 == 3)
                {
                    // The i/16 term adds one extra column for every 16 steps of i.
                    firstCell = (Range)sheet.Columns[i + columnOffset + i / 16];
                    lastCell = firstCell.get_Offset(0, -2);
                    groupRange = sheet.get_Range(lastCell, firstCell);
                    if (group)
                    {
                        groupRange.Group();
                    }
                }
            }

            // These are the columns for cash flow sheets
            for (int i = 16; i < 102; i += 17)
            {
                firstCell = (Range)sheet.Columns[i+columnOffset];
                lastCell = firstCell.get_Offset(0, -15);
                groupRange = sheet.get_Range(lastCell, firstCell);
                if (group)
                {
                    groupRange.Group();
                }
            }
        }


        /// <summary>
        /// This method applies grouping to rows based on the account tree
        /// </summary>
        public static void groupAccounts(Worksheet sheet, AccountTree accounts)
        {
            var groups = new List<GroupListNode>();

            accounts.traverseDepthFirst((first, last, level) => { groups.Add(new GroupListNode(first, last, level));}, false);

            // Sort the group list by ascending level
            groups.Sort((g1, g2) => g1.level.CompareTo(g2.level));
            // Then reverse the order
            groups.Reverse();
            // Then apply the grouping in the reverse order to the sorted list (which used to be in ascending order but has
            // has been reversed)
            groups.ForEach(g =>
                               {
                                   // if statement handles single level grouping
                                   if (g.first != g.last)
                                   {
                                       Range firstRow = (Range)sheet.Rows[g.first.xlRow];
                                       Range lastRow = (Range)sheet.Rows[g.last.xlRow];
                                       Range groupRows = sheet.get_Range(firstRow, lastRow);
                                       groupRows.Group();
                                   }
                                   else
                                   {
                                       if (!g.first.head)
                                       {
                                           Range firstRow = (Range)sheet.Rows[g.first.xlRow];
                                           firstRow.Group();
                                       }
                                   }
                               });
        }


        /// <summary>
        /// Disable Excel events and return the value of the setting prior to flipping the value.
        /// </summary>
        public static bool flipEventsOff()
        {
            bool oldEvents = Globals.ThisAddIn.Application.EnableEvents;
            Globals.ThisAddIn.Application.EnableEvents = false;
            return oldEvents;
        }

        public static void flipEventsTo(bool enable)
        {
            Globals.ThisAddIn.Application.EnableEvents = enable;
        }

        /// <summary>
        /// Disable Excel calculations and return the base value of the setting prior to having flipped was done
        /// </summary>
        public static XlCalculation flipCalcOff()
        {
            XlCalculation calcValue = Globals.ThisAddIn.Application.Calculation;
            Globals.ThisAddIn.Application.Calculation = XlCalculation.xlCalculationManual;
            return calcValue;
        }

        public static void flipCalcTo(XlCalculation calc)
        {
            Globals.ThisAddIn.Application.Calculation = calc;
        }

        /// <summary>
        /// Serialize a CubeViewState object and store it as an Excel custom property
        /// </summary>
        /// <param name="cvs">the object to serialize</param>
        /// <param name="sheet">the sheet into which metadata is stored</param>
        private static void serializeCubeViewState(CubeViewStateWrapper cvs, Worksheet sheet)
        {
            if (cvs != null)
            {
                string json = JsonConvert.SerializeObject(cvs);
                CustomProperties.bExcelCustProp_Replace(sheet, "CubeViewState_KEY_V1", json);
            }
        }

        /// <summary>
        /// Serialize a ChangeList object and store it as an Excel custom property
        /// </summary>
        /// <param name="chgList">the object to serialize</param>
        /// <param name="sheet">the sheet into which metadata is stored</param>
        private static void serializeChangeList(ChangeList chgList, Worksheet sheet)
        {
            if (chgList != null)
            {
                // Null and default values are omitted to keep the custom property small.
                string json = JsonConvert.SerializeObject(chgList,
                    Formatting.None,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Ignore,
                    });
                // The property key is the list's own Version value, so the Version field decides
                // where the list is stored.
                CustomProperties.bExcelCustProp_Replace(sheet, chgList.Version, json);
            }
        }

        public static void SerializeChangeObjects(Worksheet sheet, ChangeList chgList)
        {
            serializeChangeList(chgList, sheet);
        }
        
        public static void SerializeChangeObjects(Worksheet sheet, ChangeList chgList, CubeViewStateWrapper cvs)
        {
            serializeCubeViewState(cvs, sheet);
            serializeChangeList(chgList, sheet);
        }

        /// <summary>
        /// Execute an action for a worksheet named name
        /// </summary>
        /// <param name="sheet">the sheet to check</param>
        /// <param name="name">the desired name</param>
        /// <param name="doAction">do this action if name exists; the parameter for the action is the name object</param>
        /// <returns>true if name exists on sheet</returns>
        public static bool nameAction(Worksheet sheet, string name, Action<Name> doAction)
        {
            bool nameExists = false;
            Name nm = null;
            if (sheet != null)
            {
                // Excel Names collections are 1-based. Matching is by the suffix "!" + name, so
                // only sheet-scoped names with that exact ending count. The first match wins.
                for (int i = 1; i <= sheet.Names.Count; i++)
                {
                    nm = sheet.Names.Item(i, System.Type.Missing, System.Type.Missing);
                    if (nm.Name.EndsWith("!" + name, StringComparison.CurrentCulture))
                    {
                        nameExists = true;
                        break;
                    }
                }
            }
            // The action runs after the loop, and at most once.
            if (nameExists && nm != null)
            {
                doAction(nm);
            }
            return nameExists;
        }
        public static bool nameExists(this Worksheet sheet, String name)
        {
            bool res = false;
            ExcelAddinUtilities.nameAction(sheet, name, n => { res = true; });
            return res;
        }

        /// <summary>
        /// Try to obtain an existing Name object for a defined name
        /// </summary>
        /// <param name="sheet">the sheet to check</param>
        /// <param name="name">the desired name</param>
        /// <param name="existingName">return the existing Name object if defined on worksheet otherwise null</param>
        /// <returns>true if the name is defined on the sheet</returns>
        public static bool TryGetExistingName(Worksheet sheet, string name, out Name existingName)
        {
            // Throws on a null sheet, unlike nameAction, which returns false.
            if (sheet == null) throw new ArgumentNullException("sheet");

            Name resultName = null;
            nameAction(sheet, name, n => { resultName = n; });

            existingName = resultName;
            return existingName != null;
        }

        /// <summary>
        /// Returns true when the name is missing as well as when its value contains "#ref",
        /// ignoring case.
        /// </summary>
        public static bool nameIsInvalidRef(Worksheet sheet, String name)
        {
            bool result = true;
            Name nm = null;
            nameAction(sheet, name, n => { nm = n; });
            if (nm != null && !nm.Value.Contains("#ref", StringComparison.OrdinalIgnoreCase))
            {
                result = false;
            }
            return result;
        }

        public static bool deleteNamedRange(this Worksheet sheet, String name)
        {
            bool result = false;
            ExcelAddinUtilities.nameAction(sheet, name, n => { result = true; n.Delete(); });
            return result;
        }

        /// <summary>
        /// True when the target touches either the data range with accounts or the header range.
        /// The result is false if either named range is missing.
        /// </summary>
        public static bool selectionInAdaptiveRange(Application app, Worksheet sheet, Range target)
        {
            Range adaptiveRange = GetAdaptiveDataRangeWithAccounts(sheet);
            Range headerRange = GetAdaptiveHeaderRange(sheet);

            if (adaptiveRange == null || headerRange == null)
            {
                return false;
            }

            object missing = System.Type.Missing;
            Range aRange = app.Intersect(adaptiveRange, target,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing);

            Range hRange = app.Intersect(headerRange, target,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing);

            if (aRange != null || hRange != null)
            {
                return true;
            }
            return false;
        }

        public static bool SelectionInNamedRange(Application app, Worksheet sheet, Range target, String namedRange)
        {
            bool inRange = false;
            if (nameExists(sheet, namedRange))
            {
                object missing = System.Type.Missing;
                Range range = sheet.Range[namedRange];
                Range intersection = app.Intersect(range, target,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing, missing, missing,
                   missing);
                inRange = (intersection != null);
            }
            return inRange;
        }


        /// <summary>
        /// Deserialize a CubeViewStateWrapper object stored as an Excel custom property
        /// </summary>
        /// <param name="sheet">the sheet from which to retrieve the CubeViewState object</param>
        /// <returns>a CubeViewState object or null</returns>
        private static CubeViewStateWrapper deserializeCubeViewState(Worksheet sheet)
        {
            CubeViewStateWrapper cvs = null;
            string json = CustomProperties.ExcelCustProp_Get(sheet, "CubeViewState_KEY_V1");
            if (!(string.IsNullOrWhiteSpace(json)))
            {
                cvs = JsonConvert.DeserializeObject<CubeViewStateWrapper>(json);
            }
            return cvs;
        }

        /// <summary>
        /// Deserialize a ChangeList object stored as an Excel custom property
        /// </summary>
        /// <param name="sheet">the sheet from which to retrieve the ChangeList object</param>
        /// <returns>a ChangeList object or null</returns>
        private static ChangeList deserializeChangeList(Worksheet sheet, ISheet baseSheet)
        {
            ChangeList chgList = new ChangeList();

            // Try to retrieve latest change list
            string json = CustomProperties.ExcelCustProp_Get(sheet, "CHANGELIST_KEY_V3");
            // V3 is checked with IsNullOrEmpty, while the view state uses IsNullOrWhiteSpace. A
            // whitespace-only V3 value would therefore be handed to the deserializer.
            if (!(string.IsNullOrEmpty(json)))
            {
                chgList = JsonConvert.DeserializeObject<ChangeList>(json);
                return chgList;
            }

            // If latest change list is null then try to get change list in the old format
            int? previousFormatVersion = null;
            json = CustomProperties.ExcelCustProp_Get(sheet, "CHANGELIST_KEY_V2");
            if (!(string.IsNullOrEmpty(json)))
            {
                previousFormatVersion = 2;
                
                // Note: Key no longer used
                CustomProperties.ExcelCustProp_DeleteByKey(sheet, "CHANGELIST_KEY_V2");
            }
            else
            {
                json = CustomProperties.ExcelCustProp_Get(sheet, "CHANGELIST_KEY_V1");
                if (!(string.IsNullOrEmpty(json)))
                {
                    previousFormatVersion = 1;
                    // Note: Key no longer used
                    CustomProperties.ExcelCustProp_DeleteByKey(sheet, "CHANGELIST_KEY_V1");
                }
            }

            // Upgrade change list to the latest format
            if (previousFormatVersion != null)
            {
                JObject formatToUpgrade = JObject.Parse(json);
                chgList = ChangeListUpgrader.UpgradeChangeList(formatToUpgrade, previousFormatVersion.Value, baseSheet);
                serializeChangeList(chgList, sheet);
            }

            return chgList;
        }

        public static void deserializeChangeObjects(Worksheet sheet, ISheet baseSheet, Action<ChangeList, CubeViewStateWrapper> action)
        {
            action(deserializeChangeList(sheet, baseSheet), deserializeCubeViewState(sheet));
        }

        /// <summary>
        /// The property holds a CustomXMLPart ID. The part is deleted before its key, and nothing
        /// happens if the key is absent.
        /// </summary>
        public static void DeleteCustomXmlPart(Worksheet sheet, string customPropertyKey)
        {
            if (sheet == null) throw new ArgumentNullException("sheet");
            if (customPropertyKey == null) throw new ArgumentNullException("customPropertyKey");

            var existingKeyValue = CustomProperties.ExcelCustProp_Get(sheet, customPropertyKey);
            if (!string.IsNullOrEmpty(existingKeyValue))
            {
                var existingCustomXmlPart = sheet.Application.ActiveWorkbook.CustomXMLParts.SelectByID(existingKeyValue);
                if (existingCustomXmlPart != null)
                {
                    existingCustomXmlPart.Delete();
                }

                CustomProperties.ExcelCustProp_DeleteByKey(sheet, customPropertyKey);
            }
        }

        private static void WriteToStream(Stream stream, string text)
        {
           byte[] data = UTF8Encoding.UTF8.GetBytes(text);
           stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The XML serialized response is wrapped in a CDATA envelope. deserializeGrid strips it
        /// again with carveCDATA. The temp file is not deleted here.
        /// </summary>
        private static CustomXMLPart AddCustomXMLPart(ThisAddIn m_addIn, ExcelPlanningResponse response)
        {
            string tempFilePath = Path.GetTempFileName();

            using (Stream stream = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                WriteToStream(stream, CdataStartTag);
                XmlSerializer xmls = new XmlSerializer(typeof(ExcelPlanningResponse));
                xmls.Serialize(stream, response);
                WriteToStream(stream, CdataEndTag);
            }
            return LoadCustomXmlPartFromFile(m_addIn, tempFilePath);
        }

        /// <summary>
        /// T's propertied must be xml data contract serializable
        /// </summary>
        public static void SerializeToCustomXML<T>(Application application, Worksheet sheet, T value, string key)
        {
            // The part is added to the application's ActiveWorkbook, but reading goes through the
            // sheet's parent workbook. The two must be the same workbook for the stored ID to
            // resolve.
            string tempXmlFilePath = Path.GetTempFileName();
            CustomXMLPart addedCustomPart;
            using (Stream stream = new FileStream(tempXmlFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                XmlSerializer xmls = new XmlSerializer(typeof(T));
                xmls.Serialize(stream, value);
            }
            addedCustomPart = LoadCustomXmlPartFromFile(application, tempXmlFilePath);
            CustomProperties.bExcelCustProp_Replace(sheet, key, addedCustomPart.Id);
        }

        /// <summary>
        /// Returns default(T) when the key is absent or the part is missing or empty.
        /// </summary>
        public static T DeserializeFromCustomXML<T>(Worksheet sheet, string key)
        {
            string customId = CustomProperties.ExcelCustProp_Get(sheet, key);
            if (string.IsNullOrEmpty(customId))
            {
                return default(T);
            }

            CustomXMLPart xmlPart = sheet.Parent.CustomXMLParts.SelectByID(customId);
            if (string.IsNullOrEmpty(xmlPart?.XML))
            {
                return default(T);
            }

            XmlSerializer xmls = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xmlPart.XML))
            {
                return (T)xmls.Deserialize(reader);
            }
        }

        static CustomXMLPart LoadCustomXmlPartFromFile(ThisAddIn addIn, string xmlDataFilePath)
        {
            return LoadCustomXmlPartFromFile(addIn.Application, xmlDataFilePath);
        }
        static CustomXMLPart LoadCustomXmlPartFromFile(Application application, string xmlDataFilePath)
        {
            CustomXMLPart xmlPart = application.ActiveWorkbook.CustomXMLParts.Add();
            xmlPart.Load(xmlDataFilePath);
            return xmlPart;
        }

        /* Load json data wrapped in CDATA to active workbook. */
        public static CustomXMLPart AddCustomXmlPartWithJson<T>(ThisAddIn addIn, T data)
        {
            string tempFilePath = Path.GetTempFileName();

            using (StreamWriter writer = new StreamWriter(tempFilePath))
            {
                writer.Write(CdataStartTag);
                // Reference preservation writes $id/$ref tags, so the reader must use the same
                // setting to rebuild shared objects.
                var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings{ PreserveReferencesHandling = PreserveReferencesHandling.Objects, DefaultValueHandling = DefaultValueHandling.Ignore});
                writer.Write(json);
                writer.WriteLine(CdataEndTag);
            }

            return LoadCustomXmlPartFromFile(addIn, tempFilePath);
        }

        public static void serializeGrid(ThisAddIn m_addIn, SheetBean grid, Worksheet sheet, String levelId)
        {
            if (null != grid)
            {
                // Old parts and keys are removed first so that stale XML parts do not pile up in
                // the workbook when a grid is written again.
                DeleteCustomXmlPart(sheet, "GRID_XML_D_KEY");
                DeleteCustomXmlPart(sheet, "GRID_XML_S_KEY");
                DeleteCustomXmlPart(sheet, "FILTERED_DIM_KEY");

                string structureKeyValue = AddCustomXMLPart(m_addIn, grid.LoadSheetStructureResponse).Id;
                CustomProperties.bExcelCustProp_Replace(sheet, "GRID_XML_S_KEY", structureKeyValue);

                string detailsKeyValue = AddCustomXMLPart(m_addIn, grid.LoadSheetDataResponse).Id;
                CustomProperties.bExcelCustProp_Replace(sheet, "GRID_XML_D_KEY", detailsKeyValue);

                string filteredDimsKeyValue = AddCustomXmlPartWithJson(m_addIn, grid.FilteredDimensions).Id;
                CustomProperties.bExcelCustProp_Replace(sheet, "FILTERED_DIM_KEY", filteredDimsKeyValue);

                //this is for additional metadata store. can be updated at anytime, independent of R/W lockdown
                CustomProperties.bExcelCustProp_Replace(sheet, "SHEET_TYPE_KEY", grid.SheetType.ToString());
                CustomProperties.bExcelCustProp_Replace(sheet, "LEVEL_ID_KEY", levelId);
            }
        }
        /// <summary>
        ///  Restores the grid stored by serializeGrid. Returns a map holding the "grid" entry and,
        ///  for cube sheets, the "cubeMDM" entry.
        /// </summary>
        public static Dictionary<string, object> deserializeGrid(ThisAddIn m_addIn, Worksheet sheet, ElvaVio.Planning.Client.Version version)
        {
            var map = new Dictionary<string, object>();
            var xmlParts = m_addIn.ActiveOrActiveProtectedWorkbook.CustomXMLParts;

            string detailsKey = CustomProperties.ExcelCustProp_Get(sheet, "GRID_XML_D_KEY");
            Microsoft.Office.Core.CustomXMLPart detailsXml = xmlParts.SelectByID(detailsKey);

            string structureKey = CustomProperties.ExcelCustProp_Get(sheet, "GRID_XML_S_KEY");
            Microsoft.Office.Core.CustomXMLPart structureXml = xmlParts.SelectByID(structureKey);

            string levelId ;
            string type = CustomProperties.ExcelCustProp_Get(sheet, "SHEET_TYPE_KEY");
            string level = CustomProperties.ExcelCustProp_Get(sheet, "LEVEL_ID_KEY");
            levelId = level;

            // An unknown or missing type string falls back to enum value 0.
            APSheetType sheetType = 0;

            if (!(Enum.TryParse(type, true, out sheetType)))
            {
                sheetType = 0;
            }

            string filteredDims = string.Empty;
            string filteredDimsKey = CustomProperties.ExcelCustProp_Get(sheet, "FILTERED_DIM_KEY");
            Microsoft.Office.Core.CustomXMLPart filteredXmlPart = xmlParts.SelectByID(filteredDimsKey);
            if (filteredXmlPart != null)
            {
                filteredDims = Utilities.carveCDATA(filteredXmlPart.XML);
            }

            // The map stays empty unless both the structure and details parts are found.
            if (detailsXml != null && structureXml != null)
            {
                string structurexmlString = Utilities.carveCDATA(structureXml.XML);
                string detailsxmlString = Utilities.carveCDATA(detailsXml.XML);

                string message;
                AccountTree tree;

                SheetBean grid = SheetBean.Load(structurexmlString, detailsxmlString, sheetType, levelId, version, filteredDims, out message, out tree);

                if (grid != null)
                {
                    // Stored cell notes are dropped once a grid loads.
                    CustomProperties.ExcelCustProp_DeleteByKey(sheet, "CELL_NOTE_KEY");
                }

                map.Add("grid", grid);
                // Cube metadata is read only when the grid loaded.
                if (grid != null && grid.LoadSheetStructureResponse.Sheet.ViewState?.ViewStateInfo?.CubeDimensions != null)
                {
                    // Note: This is a nested deserialization point
                    CubeMetaDataModel cubeMDM = CubeMetaDataModel.GetCubeMetadataModel(
                        grid.LoadSheetStructureResponse.Sheet.ViewState.ViewStateInfo.CubeDimensions);
                    map.Add("cubeMDM", cubeMDM);
                }
            }
            return map;
        }

        /* Attribute [OfficeConnect] account tree serialization */
        public static void serializeAccountTree(AccountTree tree, Worksheet sheet)
        {
            if (null != tree)
            {
                // temporarily remove references to Grid so that we don't end up serializing the entire grid into each node
                SheetBean grid = tree.grid;
                tree.grid = null;

                // Clear out RowData to reduce the json output size
                tree.rows.Clear();
                tree.rowsByAid.Clear();

                List<AccountTreeNode> tmpNodeList = tree.descendantsInOrder();
                Dictionary<AccountTreeNode, AccountTreeNode> siblings = new Dictionary<AccountTreeNode, AccountTreeNode>();
                
                // Each sibling link is recorded in the map before it is nulled. The isNextSibling
                // flag is what lets deserializeAccountTree rebuild the chain from list order.
                foreach (var node in tmpNodeList)
                {
                    siblings.Add(node, node.nexSibling);
                    if (node.nexSibling != null)
                    {
                        node.nexSibling.isNextSibling = true;
                    }
                    node.nexSibling = null;
                }

                // Parents are recorded so they can be restored. Only first children are flagged,
                // and deserialization sets the parent's FirstChild only from flagged nodes.
                // Dictionary.Add throws if a node appears twice in the list.
                var parents = new Dictionary<AccountTreeNode, AccountTreeNode>();
                foreach (var node in tmpNodeList)
                {
                    parents.Add(node, node.parent);
                    if (node.parent != null && node == node.parent.FirstChild)
                    {
                        node.isFirstChild = true;
                    }
                }

                // Serialize 
                string nodesJson = JsonConvert.SerializeObject(
                    tmpNodeList,
                    new JsonSerializerSettings
                    {
                        // For instances of the same object, write object contents before and additionally write a reference tag.
                        // On deserialize the first occurrence would be instantiated then the consecutive references the same instance.
                        PreserveReferencesHandling = PreserveReferencesHandling.Objects,

                        DefaultValueHandling = DefaultValueHandling.Ignore
                        });

                // Nodes are written to the V2 key. deserializeAccountTree treats this key as the
                // current format.
                CustomProperties.bExcelCustProp_Replace(sheet, "ACCOUNT_TREE_NODES_V2", nodesJson);

                string treeJson = JsonConvert.SerializeObject(tree,
                    new JsonSerializerSettings
                    {
                        // For instances of the same object, write object contents before and additionally write a reference tag.
                        // On deserialize the first occurrence would be instantiated then the consecutive references the same instance.
                        PreserveReferencesHandling = PreserveReferencesHandling.Objects,

                        DefaultValueHandling = DefaultValueHandling.Ignore
                    });

                CustomProperties.bExcelCustProp_Replace(sheet, "ACCOUNT_TREE", treeJson);

                // Recover grid session state
                tree.grid = grid;

               
                // Recover node relational state
                foreach (var kvp in siblings)
                {
                    kvp.Key.nexSibling = kvp.Value;
                }

                foreach (var kvp in parents)
                {
                    kvp.Key.parent = kvp.Value;
                }

                // Restores the index after rows and rowsByAid were cleared above.
                tree.rebuildIndex(3);
            }
        }

        /* Attribute [DESERIALIZE][OfficeConnect] account tree serialization */
        public static AccountTree deserializeAccountTree(Worksheet sheet, APSheetType sheetType)
        {
            AccountTree tree = null;
            // Choosing not to try-catch below so as to trigger error notification in deserializeGrid, the next step in standard method flow
            string treeJson = CustomProperties.ExcelCustProp_Get(sheet, "ACCOUNT_TREE");
            if (!(string.IsNullOrWhiteSpace(treeJson)))
            {
                tree = JsonConvert.DeserializeObject<AccountTree>(treeJson);
            }

            List<AccountTreeNode> nodeData = null;
            bool useLegacyReplacementRule = false;
            // Prefer new version, but if not, check cust prop for old
            string nodeJson = CustomProperties.ExcelCustProp_Get(sheet, "ACCOUNT_TREE_NODES");
            if (!(string.IsNullOrWhiteSpace(nodeJson)))
            {
                nodeData = JsonConvert.DeserializeObject<List<AccountTreeNode>>(nodeJson);
                useLegacyReplacementRule = true;
                CustomProperties.ExcelCustProp_DeleteByKey(sheet, "ACCOUNT_TREE_NODES");
            }
            else
            {
                nodeJson = CustomProperties.ExcelCustProp_Get(sheet, "ACCOUNT_TREE_NODES_V2");
                if (!string.IsNullOrWhiteSpace(nodeJson))
                {
                    nodeData = JsonConvert.DeserializeObject<List<AccountTreeNode>>(nodeJson);
                }
            }

            if (nodeData != null)
            {
                // Restore relational state in nodes
                AccountTreeNode previousNode = null;
                // Node order matters here. A next-sibling node is linked to the node just before
                // it in the list, so the list must come in the order serializeAccountTree wrote it
                // (descendantsInOrder).
                foreach (var node in nodeData)
                {
                    // We do not persist the head node information, so check if the deserialized node is the head.
                    if (node.index == -1)
                    {
                        tree.head = node;
                    }

                    if (node.isFirstChild)
                    {
                        node.parent = tree.lookupNode(node.parentIndex);
                        if (node.parent != null)  // first check for backward compat to OCT versions before 3.5 that didnt serialize the parent node
                        {
                            node.parent.FirstChild = node;
                        }
                        tree.saveNode(node.index, node);
                    }
                    else if (node.isNextSibling)
                    {
                        if (null != previousNode)
                        {
                            AccountTreeNode prevNode = tree.lookupNode(previousNode.index);
                            prevNode.nexSibling = node;
                        }
                        node.parent = tree.lookupNode(node.parentIndex);
                        tree.saveNode(node.index, node);
                    }
                    else
                    {
                        tree.saveNode(node.index, node);
                    }

                    // Legacy nodes have every stored cell index shifted up by one. For average
                    // balance sheets the row is also shifted right by one slot, leaving slot 0
                    // null. For example, a 12-cell row becomes 13 cells with the old cell 0 now at
                    // slot 1.
                    if (useLegacyReplacementRule != false && node.dataRow != null)
                    {
                        for (int i = 0; i < node.dataRow.Length; i++)
                        {
                            if (node.dataRow[i] != null)
                            {
                                GridCell gridCell = node.dataRow[i];
                                // The pre-increment writes back the value plus one. For example,
                                // an index of 4 becomes 5.
                                gridCell.Index = ++gridCell.Index;
                            }
                        }
                        if (sheetType == APSheetType.AverageBalance)
                        {
                            GridCell[] data = new GridCell[node.dataRow.Length + 1];
                            Array.Copy(node.dataRow, 0, data, 1, node.dataRow.Length);
                            data[0] = null;
                            node.dataRow = data;
                        }
                    }

                    previousNode = node;
                }
            }

            return tree;
        }

        /*Worksheet iterator terminates with first matching sheet*/
        public static Worksheet getSheetByName(this Workbook wb, string name)
        {
            // Names are compared exactly, which is case-sensitive.
            Worksheet ws = null;
            foreach (Worksheet w in wb.Worksheets)
            {
                if (w.Name == name)
                {
                    ws = w;
                    break;
                }
            }
            return ws;
        }

        /// <summary>
        /// Escape is sent only if the window came to the foreground, so the keystroke cannot go to
        /// another application.
        /// </summary>
        public static void ExitEditMode(Application application)
        {
            if (isApplicationInEditMode(application))
            {
                Range range = application.ActiveCell;
                if (range == null)
                {
                    return;
                }

                // If the worksheet is in edit mode
                // Set the focus to the worksheet and make sure the cell is selected

                // Documented in http://msdn.microsoft.com/en-us/library/windows/desktop/ms633539(v=vs.85).aspx 
                // Windows makes a bit of an effort to bring the calling application to the foreground but isnt guaranteed everytime
                // For example , in IE8 in restricted mode , if there was source cell('A' to 'G')  that was pasted at an out of bounds destination , 
                // say AK1  , the sendkeys may not be sent so we will do a send keys below only if this attempt is successfull. 
                int foregroundResult = NativeMethods.SetForegroundWindow(application.Hwnd);

                if (foregroundResult != 0)
                {
                    application.ActiveWindow.Activate();
                    System.Windows.Forms.SendKeys.Flush();
                    System.Windows.Forms.SendKeys.SendWait("{ESC}");
                    range.Select();
                }
            }

        }

        public static bool isApplicationInEditMode(Application app)
        {
            object missing = System.Type.Missing;
            CommandBarControl theControl;
            // A disabled control with ID 18 on the worksheet menu bar is taken to mean cell edit
            // mode.
            theControl = app.CommandBars["Worksheet Menu Bar"].FindControl(1, 18, missing, missing, true);

            if (theControl != null)
            {
                if (theControl.Enabled == false)
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Function to return all cells that are formula cells. This function
        /// uses the filtered range
        /// using the AdaptiveRange as an intersecting range is not enough as we noticed
        /// the intersection also leads to even hidden cells or cells with ''. so using the
        /// adpetive range to get all formula cells and then use this function to remove empty cells 
        /// </summary>
        /// <param name="worksheet">Excel Worksheet</param>
        public static Range FormulaCellsInDataRange(Worksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            Range data = GetAdaptiveDataRange(worksheet);

            try
            {
                if (data != null)
                {
                    // SpecialCells throws 0x800A03EC when there are no formula cells. That case
                    // returns null.
                    return data.SpecialCells(XlCellType.xlCellTypeFormulas).Cells;
                }
            }
            catch (COMException ex) when (ex.HResult == unchecked((int)0x800A03EC))
            {
               //https://docs.microsoft.com/en-us/office/troubleshoot/excel/header-file-lists-error-codes-office
               //0x800A03EC is raised when no formula cells are found
            }
         
            return null;
        }
    }
}
