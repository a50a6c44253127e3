/*
 * Holds an instance code, fixed at construction, with settable effective-date and model-version
 * identifiers and a versioning flag.
 */
namespace ElvaVio.Planning.Client
{
    public class InstanceInfo
    {
        public string InstanceCode { get; }

        public string EffectiveDate { get; set; }

        public string EffectiveDateId { get; set; }

        public string ModelVersionId { get; set; }

        public bool UseModelVersioning { get; set; }

        public InstanceInfo(string instanceCode) => InstanceCode = instanceCode;
    }
}
