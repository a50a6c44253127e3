using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public enum YesNo
    {
        // this mapping guarantees the desired string representation after serialization and the default state, when the app is not setting anything
        [XmlEnum("")] None = 0,
        [XmlEnum("1")] Yes = 1,
        /// <summary>
        /// No is 2, not 0, so default(YesNo) stays None and serializes as blank.
        /// </summary>
        [XmlEnum("0")] No = 2
    }
}
