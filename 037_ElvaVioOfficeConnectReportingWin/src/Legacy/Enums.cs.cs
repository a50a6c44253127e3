namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    /// <summary>
    /// Values that denote excel colors that the colors cannot be used by publish and retrieve rows experience.
    /// </summary>
    public enum ExcelColor
    {
        /// <summary>
        /// Constant for a cell with no fill. Some symbols in the symbol font
        /// already have this color built in to the image, so setting this color is redundant.
        /// </summary>
        NoFill = -2000,
        /// <summary>
        /// The first color in the color index: <red>0</red>, <green>0</green>, <blue>0</blue>. Usually black,  but 
        /// excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Black = 1,
        /// <summary>
        /// The second color in the color index: <red>255</red>, <green>255</green>, <blue>255</blue>. Usually white, 
        /// but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        White = 2,
        /// <summary>
        /// The third color in the color index: <red>255</red>, <green>0</green>, <blue>0</blue>. Usually red, but
        /// excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Red = 3,
        /// <summary>
        /// The fourth color in the color index: <red>0</red>, <green>255</green>, <blue>0</blue>. Usually green, but
        /// excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        BrightGreen = 4,
        /// <summary>
        /// The sixth color in the color index: <red>255</red>, <green>255</green>, <blue>0</blue>. Usually yellow, but
        /// excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        DarkYellow = 6,
        /// <summary>
        /// The seventh color in the color index: <red>255</red>, <green>0</green>, <blue>255</blue>. Usually magenta,
        /// but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Pink = 7,
        /// <summary>
        /// The eigth color in the color index: <red>0</red>, <green>255</green>, <blue>255</blue>. Usually cyan, but
        /// excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Turquoise = 8,
        /// <summary>
        /// The ninth color in the color index: <red>128</red>, <green>0</green>, <blue>0</blue>. Usually dark red,
        /// but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        DarkRed = 9,
        /// <summary>
        /// The tenth color in the color index: <red>0</red>, <green>128</green>, <blue>0</blue>. Usually dark green,
        /// but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        DarkGreen = 10,
        /// <summary>
        /// The thirteenth color in the color index: <red>255</red>, <green>128</green>, <blue>0</blue>. Usually orange /
        /// violet, but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Violet = 13,
        /// <summary>
        /// The fourteenth color in the color index: <red>0</red>, <green>128</green>, <blue>128</blue>. Usually
        /// aqua / teal, but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Teal = 14,
        /// <summary>
        /// The fifteenth color in the color index: <red>192</red>, <green>192</green>, <blue>192</blue>. Usually light
        /// gray, but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Gray25 = Incomplete,
        /// <summary>
        /// In a row where the columns have mixed data (i.e. Name, Code, DataType, Time, Description, Notes),
        /// are all the columns defined? If not, this row is incomplete and will be light gray. 
        /// </summary>
        Incomplete = 15,
        /// <summary>
        /// The twentieth color in the color index: <red>153</red>, <green>204</green>, <blue>255</blue>. Called
        /// "very light blue".
        /// </summary>
        VeryLightBlue = 20,
        /// <summary>
        /// The thirty-second color in the color index: <red>0</red>, <green>0</green>, <blue>255</blue>. Usually blue,
        /// but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Blue = 32,
        /// <summary>
        /// The thirty-sixth color in the color index: <red>255</red>, <green>255</green>, <blue>153</blue>. Called
        /// "light yellow".
        /// </summary>
        LightYellow = 36,
        /// <summary>
        /// The thirty-seventh color in the color index: <red>153</red>, <green>204</green>, <blue>255</blue>. Called
        /// "light blue".
        /// </summary>
        LightBlue = 37,
        /// <summary>
        /// The fortieth color in the color index: <red>255</red>, <green>204</green>, <blue>130</blue>. Called
        /// "tan".
        /// </summary>
        Tan = 40,
        /// <summary>
        /// The forty-first color in the color index: <red>0</red>, <green>51</green>, <blue>102</blue>. Called
        /// "Dark Blue".
        /// </summary>
        DarkBlue = 41,
        /// <summary>
        /// The forty-third color in the color index: <red>51</red>, <green>51</green>, <blue>0</blue>. Called
        /// "olive green".
        /// </summary>
        OliveGreen = 43,
        /// <summary>
        /// The forty-eigth color in the color index: <red>128</red>, <green>128</green>, <blue>128</blue>. Usually
        /// medium gray, but excel users can choose a different color for any of the fixed 56 indexes.
        /// </summary>
        Gray50 = 48,
    }
}
