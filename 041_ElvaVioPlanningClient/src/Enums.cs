namespace ElvaVio.Planning.Client
{
    using System;
    using System.Text.Json.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Possible values indicating an account type. 
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// The element type is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,
        
        /// <summary>
        /// An account that can be entered in a Journal Entry form.
        /// </summary>
        [XmlEnum(Name = "GL")] GL,
                
        /// <summary>
        /// Treated as an Asset. Not output on financial statements.
        /// </summary>
        [XmlEnum(Name = "A")] Asset,

        /// <summary>
        /// Asset classified as short-term on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "B")] CurrentAsset,

        /// <summary>
        /// Treated as Liability or Equity. Not output on financial statements.
        /// </summary>
        [XmlEnum(Name = "C")] LiabilityAndEquity,
        
        /// <summary>
        /// Calculations are stored for each element. Cube sheet account, which can be referenced in worksheet formulas.
        /// </summary>
        [XmlEnum(Name = "CUBE")] Cube,

        /// <summary>
        /// Balance sheet account holding the running net earnings (loss) total of all Income statement accounts. 
        /// </summary>
        [XmlEnum(Name = "EN")] YearToDateEarningsLoss,
        
        /// <summary>
        /// Asset classified as fixed on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "F")] FixedAsset,
               
        /// <summary>
        /// Expense accounts that have their sign reversed for display on Income Statements to show the values as positive gross profit.
        /// </summary>
        [XmlEnum(Name = "G")] CostOfGoodsSold,
        
        /// <summary>
        /// Type of expense presented on the Income Statement normally.
        /// </summary>
        [XmlEnum(Name = "I")] Income,

        /// <summary>
        /// Type of expense presented on the Income Statement toward the bottom.
        /// </summary>
        [XmlEnum(Name = "J")] NonOperatingIncome,
        
        /// <summary>
        /// Default account to store foreign currency translation adjustments.
        /// </summary>
        [XmlEnum(Name = "K")] CumulativeTranslationAdjustment,
        
        /// <summary>
        /// Liability classified as long-term on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "L")] Liability,
        
        /// <summary>
        /// Liability classified as short-term on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "M")] CurrentLiability,
        
        /// <summary>
        /// A location where you can override the default percentages, and enter elimination percentages and their corresponding start and end periods.
        /// </summary>
        [XmlEnum(Name = "MI")] ConsolidationPercentages,
        
        /// <summary>
        /// A type of account that holds non-money ratios and other numeric data.
        /// </summary>
        [XmlEnum(Name = "MT")] Metric,
        
        /// <summary>
        /// Balance sheet account containing the other Balance Sheet accounts plus storing yearly Earnings(Loss) signed and unsigned in the locked close period. When annual close processing occurs, it sets the YTD Earnings to zero; this action can be used in the Balance Sheet optionally.
        /// </summary>
        [XmlEnum(Name = "N")] NetIncome,
        
        /// <summary>
        /// Asset classified as other on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "O")] OtherAsset,
        
        /// <summary>
        /// Equity classified account on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "Q")] Equity,
        
        /// <summary>
        /// Asset classified as medium-term on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "R")] LongTermAsset,
        
        /// <summary>
        /// Determines the data that can be spread.
        /// </summary>
        [XmlEnum(Name = "S")] Assumption,
        
        /// <summary>
        /// Liability classified as medium-term on the Balance Sheet.
        /// </summary>
        [XmlEnum(Name = "T")] LongTermLiability,
        
        /// <summary>
        /// A modeled account that calculates a resulting value.
        /// </summary>
        [XmlEnum(Name = "W")] Modeled,
        
        /// <summary>
        /// Type of expense presented on the Income Statement normally.
        /// </summary>
        [XmlEnum(Name = "X")] Expense,
        
        /// <summary>
        /// Rates account for dealing with multiple currencies in the Adaptive Planning system.
        /// </summary>
        [XmlEnum(Name = "XR")] ExchangeRate,
        
        /// <summary>
        /// Type of expense presented on the Income Statement toward the bottom.
        /// </summary>
        [XmlEnum(Name = "Y")] NonOperatingExpense,
        
        /// <summary>
        /// The account type is custom.
        /// </summary>
        [XmlEnum(Name = "Z")] Custom,

        /// <summary>
        /// The account is of type folder.
        /// </summary>
        Folder,

        /// <summary>
        /// The account is of type credit card.
        /// </summary>
        CreditCard,

        /// <summary>
        /// The account is of type debit.
        /// </summary>
        Debit,

        /// <summary>
        /// The account is of type inflow.
        /// </summary>
        Inflow,

        /// <summary>
        /// The account is of type intercompany customer.
        /// </summary>
        IntercompanyCustomer,

        /// <summary>
        /// The account is of type intercompany supplier.
        /// </summary>
        IntercompanySupplier,

        /// <summary>
        /// The account is of type outflow.
        /// </summary>
        Outflow,

        /// <summary>
        /// The account is of type payment in kind.
        /// </summary>
        PaymentInKind,

        /// <summary>
        /// The account is of type sales.
        /// </summary>
        Sales,

        /// <summary>
        /// The account is of type self-managed cost.
        /// </summary>
        SelfManagedCost,

        /// <summary>
        /// The account is of type non-self-managed cost.
        /// </summary>
        NonSelfManagedCost,

        /// <summary>
        /// The account is of type stock option.
        /// </summary>
        StockOption,

        /// <summary>
        /// The account is of type tax.
        /// </summary>
        Tax,

        /// <summary>
        /// The account is of type vendor prepayment.
        /// </summary>
        VendorPrePayment,

        /// <summary>
        /// The account is of type general.
        /// </summary>
        General,

        /// <summary>
        /// The account is of type vendor payment.
        /// </summary>
        VendorPayment,

        /// <summary>
        /// The account is of type statistical.
        /// </summary>
        Stat,

        /// <summary>
        /// The account is of type health.
        /// </summary>
        Health,

        /// <summary>
        /// The account is of type calculated.
        /// </summary>
        Calc,

        /// <summary>
        /// The account is of type share count.
        /// </summary>
        ShareCount,

        /// <summary>
        /// The account is of type connect.
        /// </summary>
        Connect,

        /// <summary>
        /// The account is of type time-phased.
        /// </summary>
        TimePhased,

        /// <summary>
        /// The account is of type accrual metric.
        /// </summary>
        AccrualMetric
    }

    /// <summary>
    /// The attribute type.
    /// </summary>
    public enum AttributeType
    {
        /// <summary>
        /// The attribute type is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// A dimension attribute applies to elements within a Adaptive Planning dimension and that dimension only (e.g. department).
        /// </summary>
        [XmlEnum(Name = "dimension")] Dimension,
        
        /// <summary>
        /// A level attribute applies to elements within the levels dimension.
        /// </summary>
        [XmlEnum(Name = "level")] Level,
        
        /// <summary>
        /// An account attribute applies to elements within the account dimension.
        /// </summary>
        [XmlEnum(Name = "account")] Account,
    }
    
    /// <summary>
    /// Possible values for the axis of a sheet. 
    /// </summary>
    public enum AxisType
    {
        /// <summary>
        /// X axis of the sheet.
        /// </summary>
        X,
        
        /// <summary>
        /// Y axis of the sheet.
        /// </summary>
        Y,
        
        /// <summary>
        /// Filter axis of the sheet.
        /// </summary>
        [XmlEnum(Name = "FILTER")] Filter,
    }

    /// <summary>
    /// The model calendar type.
    /// </summary>
    public enum CalendarType
    {
        /// <summary>
        /// The calendar is set to none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// Gregorian calender.
        /// </summary>
        [XmlEnum(Name = "G")] Gregorian,
        
        /// <summary>
        /// 13 period calendar.
        /// </summary>
        [XmlEnum(Name = "P")] ThirteenPeriods
    }

    /// <summary>
    /// The complex type of a time element.
    /// </summary>
    public enum ComplexType
    {
        /// <summary>
        /// No complex type.
        /// </summary>
        None = 0,

        /// <summary>
        /// A time span.
        /// </summary>
        Timespan,

        /// <summary>
        /// Period to date.
        /// </summary>
        PeriodToDate,

        /// <summary>
        /// The period to date.
        /// </summary>
        [XmlIgnore] ToDate = PeriodToDate
    }

    /// <summary>
    /// Specifies the data entry format.
    /// </summary>
    public enum DataEntryType
    {
        /// <summary>
        /// The data format is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// Data is displayed in all time periods.
        /// </summary>
        [XmlEnum(Name = "STANDARD")] Standard,
        
        /// <summary>
        /// Data is only stored in cube fields, which are displayed when the cube fields tab is selected.
        /// </summary>
        [XmlEnum(Name = "CUBE")] Cube
    }

    /// <summary>
    /// Possible values for days of the week. 
    /// </summary>
    public enum DayOfWeek
    {
        /// <summary>
        /// The day is not defined.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// Sunday.
        /// </summary>
        [XmlEnum(Name = "0")] Sunday,

        /// <summary>
        /// Monday
        /// </summary>
        [XmlEnum(Name = "1")] Monday,

        /// <summary>
        /// Tuesday
        /// </summary>
        [XmlEnum(Name = "2")] Tuesday,

        /// <summary>
        /// Wednesday
        /// </summary>
        [XmlEnum(Name = "3")] Wednesday,

        /// <summary>
        /// Thursday
        /// </summary>
        [XmlEnum(Name = "4")] Thursday,

        /// <summary>
        /// Friday
        /// </summary>
        [XmlEnum(Name = "5")] Friday,

        /// <summary>
        /// Saturday
        /// </summary>
        [XmlEnum(Name = "6")] Saturday
    }

    /// <summary>
    /// Possible values indicating a dimension element type. 
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// An invalid element type.
        /// </summary>
        None,

        /// <summary>
        /// A listing of accounts available in the account query.
        /// </summary>
        Account,

        /// <summary>
        /// A listing of account attributes.
        /// </summary>
        AccountAttribute,
        
        /// <summary>
        /// A listing of currencies used for calculations in the currency query.
        /// </summary>
        Currency,
        
        /// <summary>
        /// A listing of a dimension element types in the specified dimension id.
        /// </summary>
        Dimension,
        
        /// <summary>
        /// A lisitng of attributes defined for a particular dimension. This type is primarily useful for querying on an attribute element.
        /// </summary>
        DimensionAttribute,
        
        /// <summary>
        /// A listing of levels available in the level query.
        /// </summary>
        Level,
        
        /// <summary>
        /// A lisitng of attributes defined for levels. This type is primarily useful for querying on an attribute element.
        /// </summary>
        LevelAttribute,
        
        /// <summary>
        /// Time dimension element.
        /// </summary>
        Time,
        
        /// <summary>
        /// Version dimension element.
        /// </summary>
        Version,

        /// <summary>
        /// The element is of type to date.
        /// </summary>
        ToDate,

        /// <summary>
        /// The element is of type custom calculated calendar type.
        /// </summary>
        CustomCalculatedCalendarType,

        /// <summary>
        /// The element is of type list subsidiary.
        /// </summary>
        ListSubsidiary,

        /// <summary>
        /// The element is of type list elimination.
        /// </summary>
        ListElimination,

        /// <summary>
        /// The element is of type meta component.
        /// </summary>
        MetaComponent,

        /// <summary>
        /// The calendar (time) elements of a report request: the time tier.
        /// </summary>
        Calendar = Time
    }

    /// <summary>
    /// Represents a message type. 
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// The messages is none.
        /// </summary>
        [XmlEnum(Name = "")]
        [JsonPropertyName("")]
        None = 0,
        
        /// <summary>
        /// The message is for information only.
        /// </summary>
        [XmlEnum(Name = "INFO")]
        [JsonPropertyName("INFO")]
        Info,

        /// <summary>
        /// An error occurred.
        /// </summary>
        [XmlEnum(Name = "ERROR")]
        [JsonPropertyName("ERROR")]
        Error,

        /// <summary>
        /// A warning message.
        /// </summary>
        [XmlEnum(Name = "WARNING")]
        [JsonPropertyName("WARNING")]
        Warning
    }

    /// <summary>
    /// Represents a model element type.
    /// </summary>
    public enum ModelElementType
    {
        /// <summary>
        /// None.
        /// </summary>
        None,
        
        /// <summary>
        /// Account element.
        /// </summary>
        Account,

        /// <summary>
        /// Attribute element.
        /// </summary>
        Attribute,
        
        /// <summary>
        /// Currency element.
        /// </summary>
        Currency,

        /// <summary>
        /// Dimension element.
        /// </summary>
        Dimension,

        /// <summary>
        /// Level element.
        /// </summary>
        Level,

        /// <summary>
        /// Time element.
        /// </summary>
        Time,

        /// <summary>
        /// User element.
        /// </summary>
        User,

        /// <summary>
        /// Version element.
        /// </summary>
        Version
    }

    /// <summary>
    /// Possible values for months of the year. 
    /// </summary>
    public enum MonthOfYear
    {
        /// <summary>
        /// January.
        /// </summary>
        [XmlEnum(Name = "0")] January,

        /// <summary>
        /// February.
        /// </summary>
        [XmlEnum(Name = "1")] February,

        /// <summary>
        /// March.
        /// </summary>
        [XmlEnum(Name = "2")] March,

        /// <summary>
        /// April.
        /// </summary>
        [XmlEnum(Name = "3")] April,

        /// <summary>
        /// May.
        /// </summary>
        [XmlEnum(Name = "4")] May,

        /// <summary>
        /// June.
        /// </summary>
        [XmlEnum(Name = "5")] June,

        /// <summary>
        /// July.
        /// </summary>
        [XmlEnum(Name = "6")] July,

        /// <summary>
        /// August.
        /// </summary>
        [XmlEnum(Name = "7")] August,

        /// <summary>
        /// September.
        /// </summary>
        [XmlEnum(Name = "8")] September,

        /// <summary>
        /// October.
        /// </summary>
        [XmlEnum(Name = "9")] October,

        /// <summary>
        /// November.
        /// </summary>
        [XmlEnum(Name = "10")] November,

        /// <summary>
        /// December.
        /// </summary>
        [XmlEnum(Name = "11")] December
    }


    /// <summary>
    /// Represents a Workflow period algorithm. 
    /// </summary>
    public enum PeriodAlgorithm
    {
        /// <summary>
        /// The period algorithm is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// The period is the first day of the week in this quarter's ending month.
        /// </summary>
        [XmlEnum(Name = "1")] FirstDayOfWeekInQuarterOneFirstMonth
    }
    
    /// <summary>
    /// Possible planning sheet types.
    /// </summary>
    public enum PlanningSheetType
    {
        /// <summary>
        /// A standard sheet.
        /// </summary>
        Standard,

        /// <summary>
        /// A modeled sheet.
        /// </summary>
        Modeled,

        /// <summary>
        /// A cube sheet.
        /// </summary>
        Cube
    }

    /// <summary>
    /// Possible values for quarters of the year. 
    /// </summary>
    public enum QuarterOfYear
    {
        /// <summary>
        /// The quarter is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// First quarter.
        /// </summary>
        [XmlEnum(Name = "1")] FirstQuarter,
        
        /// <summary>
        /// Second quarter.
        /// </summary>
        [XmlEnum(Name = "2")] SecondQuarter,
        
        /// <summary>
        /// Third quarter.
        /// </summary>
        [XmlEnum(Name = "3")] ThirdQuarter,
        
        /// <summary>
        /// Fourth quarter.
        /// </summary>
        [XmlEnum(Name = "4")] FourthQuarter
    }

    /// <summary>
    /// Rollup mode for dimension and account elements.
    /// </summary>
    public enum RollupMode
    {
        /// <summary>
        /// The mode is none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Display rollup elements and account leafs.
        /// </summary>
        RollupOrLeaf,

        /// <summary>
        /// Display all the elements that are not categorized under a parent (total) element.
        /// </summary>
        Uncategorized,

        /// <summary>
        /// Display only the elements that are directly under the selected element in the hierarchy.
        /// </summary>
        MyImmediateChildren,

        /// <summary>
        /// Display leaf elements with their elimination percentage.
        /// </summary>
        Elimination,

        /// <summary>
        /// The rollup mode is default.
        /// </summary>
        Default,

        /// <summary>
        /// The rollup mode is incremental.
        /// </summary>
        Incremental,

        /// <summary>
        /// The rollup mode is total.
        /// </summary>
        Total,

        /// <summary>
        /// The rollup mode is self.
        /// </summary>
        Self,

        /// <summary>
        /// The rollup mode is descendants.
        /// </summary>
        Descendants,

        /// <summary>
        /// The rollup mode is descendants and self.
        /// </summary>
        DescendantsAndSelf,

        /// <summary>
        /// The rollup mode is force rollup.
        /// </summary>
        ForceRollup,

        /// <summary>
        /// The rollup mode is force drilldown.
        /// </summary>
        ForceDrilldown
    }

    /// <summary>
    /// OPTIONAL. The value specified in this element is the type of element in the dimension room that will be used to filter the results. 
    /// </summary>
    public enum SecuredDimensionType
    {
        /// <summary>
        /// The dimension type is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// Account attribute sheet.
        /// </summary>
        [XmlEnum(Name = "ACCOUNT")] Account,
        
        /// <summary>
        /// Level attribute sheet.
        /// </summary>
        [XmlEnum(Name = "LEVEL")] Level,
        
        /// <summary>
        /// Version attribute sheet.
        /// </summary>
        [XmlEnum(Name = "VERSION")] Version,
        
        /// <summary>
        /// Custom dimension sheet.
        /// </summary>
        [XmlEnum(Name = "CUSTOM_DIMENSION")] CustomDimension,
        
        /// <summary>
        /// Dimension attribute sheet.
        /// </summary>
        [XmlEnum(Name = "CUSTOM_ATTRIBUTE")] CustomAttribute,

        /// <summary>
        /// The secured dimension is time.
        /// </summary>
        [XmlEnum(Name = "TIME")] Time,

        /// <summary>
        /// The secured dimension is the plan.
        /// </summary>
        [XmlEnum(Name = "PLAN")] Plan,

        /// <summary>
        /// The secured dimension is a custom attribute.
        /// </summary>
        [XmlIgnore] Attributes = CustomAttribute,

        /// <summary>
        /// The secured dimension is a custom dimension.
        /// </summary>
        [XmlIgnore] Dimension = CustomDimension
    }

    /// <summary>
    /// Specifies the optional type of secured dimension room that will be used to filter the results.
    /// </summary>
    public enum SecuredDimensionsFilterByType
    {
        /// <summary>
        /// The type is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// User is the default.
        /// </summary>
        [XmlEnum(Name = "user")] User,
        
        /// <summary>
        /// Company.
        /// </summary>
        [XmlEnum(Name = "company")] Company,

        /// <summary>
        /// Secured.
        /// </summary>
        [XmlEnum(Name = "secured")] Secured,

        /// <summary>
        /// Custom secured.
        /// </summary>
        [XmlEnum(Name = "customSecured")] CustomSecured
    }


    /// <summary>
    /// Indicates the sheet types to be manipulated.
    /// </summary>
    public enum SheetRequestType
    {
        /// <summary>
        /// The sheet is a sheet.
        /// </summary>
        Sheets,

        /// <summary>
        /// The sheet is an assumption.
        /// </summary>
        Assumptions,

        /// <summary>
        /// The sheet is a normal sheet.
        /// </summary>
        Normal = Sheets,

        /// <summary>
        /// The sheet is a standard sheet.
        /// </summary>
        Asap = Sheets,

        /// <summary>
        /// The sheet is an assumption.
        /// </summary>
        Assumption = Assumptions
    }

    /// <summary>
    /// Zero and blank suppress data option.
    /// </summary>
    public enum SuppressDataOption
    {
        /// <summary>
        /// The data option is none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// Do not suppress (Default).
        /// </summary>
        [XmlEnum(Name = "0")] SuppressNothing,
        
        /// <summary>
        /// Suppress blank cells.
        /// </summary>
        [XmlEnum(Name = "1")] SuppressBlank,
        
        /// <summary>
        /// Suppress blank and zero cells.
        /// </summary>
        [XmlEnum(Name = "2")] SuppressZeroBlank,

        /// <summary>
        /// Suppress the rows whose values are all zero or blank.
        /// </summary>
        [XmlIgnore] Rows = SuppressZeroBlank
    }

    /// <summary>
    /// True or false enum.
    /// </summary>
    public enum TrueFalse
    {
        /// <summary>
        /// It is not true or false.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,
        
        /// <summary>
        /// It is true.
        /// </summary>
        [XmlEnum(Name = "true")] True,
        
        /// <summary>
        /// It is false.
        /// </summary>
        [XmlEnum(Name = "false")] False
    }

    /// <summary>
    /// Applies only to versions. The version options is a list of options used to determine which version's folders and versions to display.
    /// </summary>
    public enum VersionOption
    {
        /// <summary>
        /// The value of the option is none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Display all public versions and versions you created.
        /// </summary>
        All,
        
        /// <summary>
        /// Display only the folder and versions passed in as a parameter.
        /// </summary>
        Single,

        /// <summary>
        /// The input (working) data of the version.
        /// </summary>
        Input,

        /// <summary>
        /// The current version.
        /// </summary>
        Current
    }
    
    /// <summary>
    /// The version type.
    /// </summary>
    public enum VersionType
    {
        /// <summary>
        /// The version is of type none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,
        
        /// <summary>
        /// The version is of type Actuals.
        /// </summary>
        [XmlEnum(Name = "ACTUALS")] Actuals,
        
        /// <summary>
        /// The verison is of type JournalEntry.
        /// </summary>
        [XmlEnum(Name = "JOURNAL_ENTRY")] JournalEntry,
        
        /// <summary>
        /// The version is of type planning.
        /// </summary>
        [XmlEnum(Name = "PLANNING")] Planning,

        /// <summary>
        /// Folder
        /// </summary>
        [XmlEnum(Name = "VERSION_FOLDER")] Folder,
        
        /// <summary>
        /// The version is of type scenario.
        /// </summary>
        [XmlEnum(Name = "SCENARIO")] Scenario,

        /// <summary>
        /// The version holds changes relative to another version.
        /// </summary>
        [XmlEnum(Name = "DELTA")] Delta,

        /// <summary>
        /// The version holds adjustments to actuals.
        /// </summary>
        [XmlEnum(Name = "ADJUSTMENTS")] Adjustments,

        /// <summary>
        /// The version is of type freeform.
        /// </summary>
        [XmlEnum(Name = "FREEFORM")] Freeform,

        /// <summary>
        /// The version is a view of other versions.
        /// </summary>
        [XmlEnum(Name = "VIEW")] View,

        /// <summary>
        /// The version is a header that groups versions and can't be selected.
        /// </summary>
        [XmlEnum(Name = "HEADER")] Header,

        /// <summary>
        /// The version is a working sandbox.
        /// </summary>
        [XmlEnum(Name = "WORKING_SANDBOX")] WORKING_SANDBOX,

        /// <summary>
        /// The version is of type planning.
        /// </summary>
        [XmlIgnore] Plan = Planning,

        /// <summary>
        /// The version is of type scenario.
        /// </summary>
        [XmlIgnore] Scenarios = Scenario
    }

    /// <summary>
    /// Possible values for workflow status. 
    /// </summary>
    public enum WorkflowStatus
    {
        /// <summary>
        /// The workflow is set to none.
        /// </summary>
        [XmlEnum(Name = "")] None = 0,

        /// <summary>
        /// In progress.
        /// </summary>
        [XmlEnum(Name = "I")] InProgress,
        
        /// <summary>
        /// Submitted.
        /// </summary>
        [XmlEnum(Name = "S")] Submitted,
        
        /// <summary>
        /// Rejected
        /// </summary>
        [XmlEnum(Name = "R")] Rejected,
        
        /// <summary>
        /// Approved
        /// </summary>
        [XmlEnum(Name = "A")] Approved,
        
        /// <summary>
        /// Locked.
        /// </summary>
        [XmlEnum(Name = "L")] Locked,

        /// <summary>
        /// Rolled up from the levels below.
        /// </summary>
        [XmlEnum(Name = "ROLLUP")] Rollup,
    }
}
