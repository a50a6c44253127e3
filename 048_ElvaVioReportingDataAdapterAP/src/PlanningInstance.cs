namespace ElvaVio.Reporting.DataAdapter.AP
{
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("{Id}")]
    public class PlanningInstance : DataInstance
    {
        /// <summary>
        /// This stays null until the first SetOptionValue call, and readers treat null as "no
        /// options set".
        /// </summary>
        private Dictionary<string, bool> options;

        /// <summary>
        /// Gets the code of the default currency for this instance.
        /// </summary>
        public string DefaultCurrencyCode { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningInstance" /> class.
        /// </summary>
        /// <param name="id">The identity for this data instance.</param>
        /// <param name="name">The name of the data instance.</param>
        /// <param name="adapterId">The identity of the data adapter that created this instance.</param>
        /// <param name="defaultCurrency">The default currency code.</param>
        /// <param name="isDefault">True if this is the default instance.</param>
        /// <param name="areElementsSecured">True if the dimensions are secured.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <param name="id" /> is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown when <param name="name" /> is null or empty.</exception>
        /// <remarks>If id == null then an exception is thrown.</remarks>
        public PlanningInstance(
            PlanningInstanceIdentity id,
            string name,
            int adapterId,
            string defaultCurrency,
            bool isDefault,
            bool areElementsSecured)
            : base(id, name, adapterId, isDefault, areElementsSecured)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // The base constructor has already run with these arguments before these checks.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            // This may be null or empty; unlike name, it is not validated.
            this.DefaultCurrencyCode = defaultCurrency;
        }

        /// <summary>
        /// Gets the instance code.
        /// </summary>
        public static string GetInstanceCode(DataInstance dataInstance)
        {
            // This returns null for a null instance, a non-planning instance, or an id that is not
            // a PlanningInstanceIdentity.
            return (dataInstance as PlanningInstance)?.Id is PlanningInstanceIdentity planningInstanceIdentity ?
                planningInstanceIdentity.Code :
                null;
        }

        /// <summary>
        /// Gets the effective date date corresponding to the <paramref name="dataInstance"/>.
        /// </summary>
        /// <param name="dataInstance">Instance for which to get the effective date. Can be null.</param>
        /// <returns>The effective date date, or null if the instance doesn't have an effective date.</returns>
        public static string GetEffectiveDate(DataInstance dataInstance)
        {
            return GetEffectiveDateIdentity(dataInstance)?.Date;
        }

        /// <summary>
        /// Creates the instance info for a data instance.
        /// </summary>
        /// <param name="dataInstance">Data Instance.</param>
        /// <returns>Instance info.</returns>
        public static InstanceInfo CreateInstanceInfo(DataInstance dataInstance)
        {
            InstanceEffectiveDateValueIdentity effectiveDateIdentity = GetEffectiveDateIdentity(dataInstance);
            PlanningInstance planningInstance = dataInstance as PlanningInstance;

            // When there is no effective date, EffectiveDate and EffectiveDateId stay null, and
            // model versioning defaults to false.
            return new InstanceInfo(GetInstanceCode(planningInstance))
            {
                EffectiveDate = effectiveDateIdentity?.Date,
                EffectiveDateId = effectiveDateIdentity?.Id ?? effectiveDateIdentity?.Date,
                UseModelVersioning = planningInstance?.GetOptionValue(InstanceOption.ModelVersioning) ?? false,
            };
        }

        /// <summary>
        /// Creates the instance info for a data instance.
        /// </summary>
        /// <param name="dataInstance">Data Instance.</param>
        /// <param name="elementsVersionIdentity">Identity for the version to get the instance info for.</param>
        /// <returns>Instance info.</returns>
        public static InstanceInfo CreateInstanceInfo(DataInstance dataInstance, Identity elementsVersionIdentity)
        {
            InstanceInfo instanceInfo = CreateInstanceInfo(dataInstance);
            // Any identity that is not an ElementsVersionIdentity leaves ModelVersionId null.
            instanceInfo.ModelVersionId = (elementsVersionIdentity as ElementsVersionIdentity)?.Id;

            return instanceInfo;
        }

        /// <summary>
        /// Sets the value of an option.
        /// </summary>
        /// <param name="option">Name of option.</param>
        /// <param name="value">Value.</param>
        internal void SetOptionValue(string option, bool value)
        {
            if (this.options == null)
            {
                this.options = new Dictionary<string, bool>();
            }

            this.options[option] = value;
        }

        /// <summary>
        /// Returns the value of an option.
        /// </summary>
        /// <param name="option">Name of option.</param>
        /// <returns>Value of option.</returns>
        internal bool GetOptionValue(string option)
        {
            bool result = false;
            // A missing option and a missing dictionary both read as false.
            return (this.options?.TryGetValue(option, out result) ?? false) && result;
        }

        public override DataInstance ShallowClone()
        {
            var planningInstance = new PlanningInstance(
                (PlanningInstanceIdentity)this.Id,
                this.Name,
                this.DataAdapterId,
                this.DefaultCurrencyCode,
                this.IsDefault,
                this.AreElementsSecured)
            {
                SessionTimeout = this.SessionTimeout,
            };

            // The options are copied entry by entry, so the clone does not share the source's
            // dictionary.
            this.CopyOptionsTo(planningInstance);

            return planningInstance;
        }

        /// <summary>
        /// Copy options to <paramref name="planningInstance"/>.
        /// </summary>
        /// <param name="planningInstance">Planning instance to copy properties to.</param>
        protected void CopyOptionsTo(PlanningInstance planningInstance)
        {
            Throw.IfNull(planningInstance, nameof(planningInstance));

            if (this.options == null)
            {
                return;
            }

            foreach (KeyValuePair<string, bool> option in this.options)
            {
                planningInstance.SetOptionValue(option.Key, option.Value);
            }
        }

        private static InstanceEffectiveDateValueIdentity GetEffectiveDateIdentity(DataInstance dataInstance)
        {
            return dataInstance?.GetPropertyValue(PlanningInstancePropertyIdentity.EffectiveDateIdentity) as InstanceEffectiveDateValueIdentity;
        }
    }
}
