namespace ElvaVio.Common
{
    /// <summary>
    /// A data instance the user can work in, such as a planning instance.
    /// </summary>
    public class Instance : Instance<Instance>
    {
        public Instance(Identity id, string name) : base(id, name) { }

        public Instance(Identity id, string name, bool isDefault) : base(id, name, isDefault) { }

        public Instance(Identity id, string name, bool isDefault, bool areElementsSecured)
            : base(id, name, isDefault, areElementsSecured) { }
    }
}
