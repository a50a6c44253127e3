using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// A data instance of the mock adapter.
    /// </summary>
    public class MockDataInstance : DataInstance
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockDataInstance"/> class.
        /// </summary>
        /// <param name="id">The instance identity.</param>
        /// <param name="name">The instance name.</param>
        /// <param name="dataAdapterId">The data adapter ID.</param>
        public MockDataInstance(Identity id, string name, int dataAdapterId)
            : base(id, name, dataAdapterId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockDataInstance"/> class.
        /// </summary>
        /// <param name="id">The instance identity.</param>
        /// <param name="name">The instance name.</param>
        /// <param name="dataAdapterId">The data adapter ID.</param>
        /// <param name="isDefault">Whether this is the default instance.</param>
        /// <param name="areElementsSecured">Whether access to the elements is restricted per user.</param>
        public MockDataInstance(Identity id, string name, int dataAdapterId, bool isDefault, bool areElementsSecured)
            : base(id, name, dataAdapterId, isDefault, areElementsSecured)
        {
        }
    }
}
