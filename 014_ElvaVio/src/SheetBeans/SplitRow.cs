namespace SheetBeans
{
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using ElvaVio.Planning.Client.ExcelPlanning;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Xml;

    // This is the generated class for JSON class 'SplitRow'.
    public class SplitRow
    {
        /// <summary>
        /// The two flags come straight from the reply JSON; a missing key leaves them false.
        /// </summary>
        public bool success;
        public bool showUserMessage;

        [JsonProperty("results")]
        public SplitRowResults Results;
        /// <summary>
        /// Never read from the reply JSON; it stays null after loadXML and is left for the caller
        /// to fill.
        /// </summary>
        [JsonIgnore]
        public string newGridSerial;

        // The bean for carving a JSON path from XML named 'results'.
        public class Args
        {
            public string id;
            public int aspid;
            public string code;
            public string label;
            public int precision;
            public bool planByDelta;
            public bool cumulative;
            public bool actualsByDelta;
            public string displayAs;
            public string parentRowId;
            public string parentAccountSplitId;
            public int aid;
            public int pid;
            public bool blank;
            [JsonProperty("canSplitRow")]
            public bool CanSplitRow { get; set; }
            [JsonProperty("canDeleteSplit")]
            public bool? CanDeleteSplit { get; set; }
        }

        // The bean for carving a JSON path from XML named 'results'.
        public class PlanningCommand
        {
            public string name;
            public Args args;
        }

        // The bean for carving a JSON path from XML named 'results'.
        public class SplitRowResults
        {
            public List<PlanningCommand> command;
            public List<Cell> cells;
        }

        /// <summary>
        /// Returns null when nothing could be carved from the reply, or when the XML or JSON fails
        /// to parse; those two failures are logged, not thrown, so callers must check for null.
        /// </summary>
        public static SplitRow loadXML(string xml)
        {
            SplitRow SplitRow = null;

            try
            {
                string splitString = XmlUtilities.carveFeederJsonFromResponse(xml);
                // A null carve result means the reply had no JSON payload, and the method returns
                // null without trying to deserialize.
                if (splitString != null)
                {
                    // deserialize the JSON
                    SplitRow = JsonConvert.DeserializeObject<SplitRow>(
                        splitString);
                }
            }
            catch (XmlException xex)
            {
                ElvaVio.Common.Logger.LogException(xex);
            }
            catch (JsonException ex)
            {
                ElvaVio.Common.Logger.LogException(ex);
            }

            return SplitRow;
        }
    }
}
