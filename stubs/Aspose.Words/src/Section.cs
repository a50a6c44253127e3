// Stand-in for a document section of the paid word-processing library Aspose.Words, which is never
// used here: a section of the in-memory document, with its body.
namespace Aspose.Words
{
    /// <summary>
    /// A section of a document.
    /// </summary>
    public class Section : CompositeNode
    {
        internal Section()
        {
            this.Body = new Body();
            this.AppendChild(this.Body);
        }

        /// <summary>
        /// Gets the main text of the section.
        /// </summary>
        public Body Body { get; }
    }
}
