namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Contains an Account element from the Planning API.
    /// </summary>
    public class AccountElement : PlanningElement, IAccountElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountElement"/> class.
        /// </summary>
        /// <param name="responseAccount">The Account element contained in a Planning retrieve Accounts output object.</param>
        /// <param name="accountType">The subtype of element.</param>
        internal AccountElement(Planning.Client.Account responseAccount, PlanningElementType accountType)
            : base((responseAccount ?? throw new ArgumentNullException("responseAccount")).Id, accountType, responseAccount.Name, responseAccount.Description)
        {
            // The base constructor has already run with this name, so an empty name is rejected
            // only after the base has seen it.
            if (string.IsNullOrEmpty(responseAccount.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "responseAccount");
            }

            // Both translations fall back to None for any value they do not list, so unknown
            // service values never throw here.
            this.AccountClass = TranslateAccountCode(responseAccount.AccountType);
            this.AccountDataEntryType = TranslateDataEntryType(responseAccount.DataEntryType);
            this.Code = responseAccount.Code;
            this.IsContraAccount = responseAccount.IsContraAccount;
        }

        /// <summary>
        /// The AccountClass enumeration.
        /// </summary>
        public enum AccountClassType
        {
            /// <summary>
            /// Unknown or Not Supported
            /// </summary>
            None,

            /// <summary>
            /// Account Grouping to organize the descendants
            /// </summary>
            Folder,

            /// <summary>
            /// General Ledger Account
            /// </summary>
            GeneralLedger,

            /// <summary>
            /// Account Driven by data on a Cube
            /// </summary>
            Cube,

            /// <summary>
            /// System Calculated Account
            /// </summary>
            System,

            /// <summary>
            /// Assumption Account
            /// </summary>
            Assumption,

            /// <summary>
            /// Modeled (Formula-driven) Account
            /// </summary>
            Modeled,

            /// <summary>
            /// Custom Account
            /// </summary>
            Custom,

            /// <summary>
            /// Cumulative Translation Adjustment
            /// </summary>
            CumulativeTranslationAdjustment,

            /// <summary>
            /// Metrics
            /// </summary>
            Metric,

            /// <summary>
            /// Predefined Account
            /// </summary>
            Predefined,
        }

        /// <summary>
        /// Gets the Account class type.
        /// </summary>
        public AccountClassType AccountClass { get; private set; }

        /// <summary>
        /// Gets the data entry type.
        /// </summary>
        public AccountDataEntryType AccountDataEntryType { get; private set; }

        /// <summary>
        /// Gets the Account name, as defined by the customer.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets a value indicating whether Contra accounts are enabled.
        /// </summary>
        public bool IsContraAccount { get; private set; }

        /// <inheritdoc/>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case 1: return this.Code;
                // Label 22 shows a single symbol for contra accounts and an empty string
                // otherwise, never null.
                case 22: return this.IsContraAccount ? char.ConvertFromUtf32(9680) : string.Empty;
                default: return base.GetLabelValue(labelId);
            }
        }

        /// <inheritdoc/>
        public override string ReviewName
        {
            get
            {
                // A missing code leaves the bare name; an empty code still adds a suffix, so
                // "Cash" with code "" becomes "Cash ()".
                string suffix = this.Code == null ? string.Empty : " (" + this.Code + ")";
                return this.Name + suffix;
            }
        }

        private static AccountDataEntryType TranslateDataEntryType(Planning.Client.DataEntryType dataEntryType)
        {
            switch (dataEntryType)
            {
                case Planning.Client.DataEntryType.Standard: return AccountDataEntryType.Standard;
                case Planning.Client.DataEntryType.Cube: return AccountDataEntryType.Cube;
                case Planning.Client.DataEntryType.None: return AccountDataEntryType.None;
                // Unlisted data entry types collapse to None, the same as an explicit None.
                default: return AccountDataEntryType.None;
            }
        }

        private static AccountClassType TranslateAccountCode(Planning.Client.AccountType accountType)
        {
            switch (accountType)
            {
                case Planning.Client.AccountType.Folder:
                    return AccountClassType.Folder;
                case Planning.Client.AccountType.CreditCard:
                case Planning.Client.AccountType.Debit:
                case Planning.Client.AccountType.Inflow:
                case Planning.Client.AccountType.IntercompanyCustomer:
                case Planning.Client.AccountType.IntercompanySupplier:
                case Planning.Client.AccountType.Outflow:
                case Planning.Client.AccountType.PaymentInKind:
                case Planning.Client.AccountType.Sales:
                case Planning.Client.AccountType.SelfManagedCost:
                case Planning.Client.AccountType.NonSelfManagedCost:
                case Planning.Client.AccountType.StockOption:
                case Planning.Client.AccountType.Tax:
                case Planning.Client.AccountType.VendorPrePayment:
                case Planning.Client.AccountType.General:
                case Planning.Client.AccountType.VendorPayment:
                case Planning.Client.AccountType.Stat:
                case Planning.Client.AccountType.Health:
                    // Every ledger-style type listed above maps to GeneralLedger; a new service
                    // type must be added here or it becomes None.
                    return AccountClassType.GeneralLedger;
                case Planning.Client.AccountType.Cube:
                    return AccountClassType.Cube;
                case Planning.Client.AccountType.CumulativeTranslationAdjustment:
                    return AccountClassType.CumulativeTranslationAdjustment;
                case Planning.Client.AccountType.Calc:
                    // Calc and TimePhased both map to Predefined.
                    return AccountClassType.Predefined;
                case Planning.Client.AccountType.ShareCount:
                    return AccountClassType.Metric;
                case Planning.Client.AccountType.Assumption:
                    return AccountClassType.Assumption;
                case Planning.Client.AccountType.Connect:
                    return AccountClassType.Modeled;
                case Planning.Client.AccountType.TimePhased:
                    return AccountClassType.Predefined;
                case Planning.Client.AccountType.AccrualMetric:
                    return AccountClassType.Custom;
                default:
                    // Types not listed here surface as None rather than failing construction.
                    return AccountClassType.None;
            }
        }
    }
}
