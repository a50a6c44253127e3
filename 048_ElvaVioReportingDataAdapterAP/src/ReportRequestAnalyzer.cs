namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using ElvaVio.Common;

    /// <summary>
    /// Analyzes a ReportRequest object, providing easy lookup of relevant information.
    /// </summary>
    internal class ReportRequestAnalyzer
    {
        /// <summary>
        /// One set of element types per axis, indexed in step with reportAxes. Only two sets exist,
        /// so GetAxisForType and the conflict check cover at most the first two axes.
        /// </summary>
        private readonly HashSet<ReportElementType>[] axisTypes = new[] { new HashSet<ReportElementType>(), new HashSet<ReportElementType>() };

        private readonly DefaultsData defaultsData;
        private readonly IPlanningElementTypeFactory elementTypeFactory;
        private readonly ReportAxis[] reportAxes;
        private readonly IResultMessagesBuilder resultBuilder;
        private ReportAxis timeAxis;
        private ReportAxis accountAxis;
        private ReportAxis levelAxis;

        /// <summary>
        /// Gets a value indicating whether the defaults contain account.
        /// </summary>
        public bool DefaultsIncludeAccount { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the defaults contain time.
        /// </summary>
        public bool DefaultsIncludeTime { get; private set; }

        /// <summary>
        /// gets a value indicating whether the defaults contain level.
        /// </summary>
        public bool DefaultsIncludeLevel { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportRequestAnalyzer"/> class.
        /// </summary>
        /// <param name="request">The report request.</param>
        /// <param name="defaultsData">The defaults data.</param>
        /// <param name="elementTypeFactory">The element type factory.</param>
        /// <param name="resultBuilder">The result builder.</param>
        public ReportRequestAnalyzer(ReportRequest request, DefaultsData defaultsData, IPlanningElementTypeFactory elementTypeFactory, IResultMessagesBuilder resultBuilder)
        {
            // The axes are copied to an array once, so every index into axisTypes refers to the
            // same axis order.
            this.reportAxes = Throw.IfNull(request, "request").Axes.ToArray();
            this.defaultsData = Throw.IfNull(defaultsData, nameof(defaultsData));
            this.elementTypeFactory = Throw.IfNull(elementTypeFactory, nameof(elementTypeFactory));
            this.resultBuilder = Throw.IfNull(resultBuilder, nameof(resultBuilder));
        }

        /// <summary>
        /// Analyzes the requested report schema and the defaults.
        /// </summary>
        /// <returns><c>True</c> on success; <c>false</c> on failure.</returns>
        public bool Analyze()
        {
            // Check for the time, account and level type present in the defaults.
            foreach (var group in this.defaultsData.DefaultSets)
            {
                // The cast throws if a default set's key id is not a PlanningElementTypeIdentity.
                // Entity types other than those listed do not change any flag.
                switch (((PlanningElementTypeIdentity)group.Key.Id).EntityType)
                {
                    case EntityType.Account:
                    case EntityType.AccountAttribute:
                        this.DefaultsIncludeAccount = true;
                        break;
                    case EntityType.Level:
                    case EntityType.LevelAttribute:
                        this.DefaultsIncludeLevel = true;
                        break;
                    case EntityType.Time:
                        this.DefaultsIncludeTime = true;
                        break;
                }
            }

            // The defaults flags must be set before the axes are analyzed, because both the result
            // of AnalyzeAxes and GetAxisForType read them.
            return this.AnalyzeAxes();
        }

        /// <summary>
        /// Gets the element axis for the given type if it has been specified in the request.
        /// </summary>
        /// <param name="type">The type of element to look for.</param>
        /// <returns>A report axis the contains the specified element type, or <c>null</c> if that type is not specified in the request.</returns>
        public ReportAxis GetAxisForType(ReportElementType type)
        {
            for (var i = 0; i < this.axisTypes.Length && i < this.reportAxes.Length; ++i)
            {
                // Time is also reported on the chosen time axis when it comes only from the
                // defaults. The first matching axis wins.
                if (this.axisTypes[i].Contains(type) || (type.Equals(this.elementTypeFactory.TimeElementType) && this.DefaultsIncludeTime && this.reportAxes[i] == this.timeAxis))
                {
                    return this.reportAxes[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Determines if the given axis contains time.
        /// </summary>
        /// <param name="axis">The axis to query.</param>
        /// <returns><c>True</c> if the axis contains time or if time is in the defaults; otherwise <c>false</c>.</returns>
        public bool IsTimeAxis(ReportAxis axis)
        {
            return axis == this.timeAxis;
        }

        /// <summary>
        /// Determines if the given axis contains account.
        /// </summary>
        /// <param name="axis">The axis to query.</param>
        /// <returns><c>True</c> if the axis contains account or if account is in the defaults and this axis has been chosen to contain it; otherwise <c>false</c>.</returns>
        public bool IsAccountAxis(ReportAxis axis)
        {
            return axis == this.accountAxis;
        }

        /// <summary>
        /// Determines if the given axis contains level.
        /// </summary>
        /// <param name="axis">The axis to query.</param>
        /// <returns><c>True</c> if the axis contains level or if level is in the defaults and this axis has been chosen to contain it; otherwise <c>false</c>.</returns>
        public bool IsLevelAxis(ReportAxis axis)
        {
            return axis == this.levelAxis;
        }

        /// <summary>
        /// Chooses the time, account and level axes and fills axisTypes. Returns false if any of
        /// these three is neither on an axis nor in the defaults.
        /// </summary>
        private bool AnalyzeAxes()
        {
            ReportAxis accountAttributeAxis = null;
            ReportAxis levelAttributeAxis = null;
            
            var accountCount = 0;
            var levelCount = 0;
            var accountAxisIsFixed = false;
            var levelAxisIsFixed = false;

            // Check for explicit line item / context account presence in the request.
            for (var i = 0; i < this.reportAxes.Length; i++)
            {
                var coordinateCount = 0;
                var accountAttributeCount = 0;
                var levelAttributeCount = 0;
                foreach (var coordinate in this.reportAxes[i].Coordinates)
                {
                    coordinateCount++;

                    var seenAccountOnCoordinate = false;
                    var seenAccountAttributeOnCoordinate = false;
                    var seenLevelOnCoordinate = false;
                    var seenLevelAttributeOnCoordinate = false;
                    foreach (var type in coordinate.ElementTypes)
                    {
                        // Check for line item/context account
                        var pi = type.Id as PlanningElementTypeIdentity;
                        if (pi != null)
                        {
                            // Context counts as time. The last axis that holds either one becomes
                            // the time axis.
                            if (pi.EntityType == EntityType.Time || pi.EntityType == EntityType.Context)
                            {
                                this.timeAxis = this.reportAxes[i];
                            }
                            else if (pi.EntityType == EntityType.Account && !seenAccountOnCoordinate)
                            {
                                // The first axis holding account is kept unless an all-attribute
                                // axis replaces it later.
                                if (this.accountAxis is null)
                                {
                                    this.accountAxis = this.reportAxes[i];
                                }

                                // Counted at most once per coordinate, so it can be compared with
                                // coordinateCount. This count runs across all axes and is not
                                // reset for each axis.
                                accountCount++;
                                seenAccountOnCoordinate = true;
                            }
                            else if (pi.EntityType == EntityType.AccountAttribute && !seenAccountAttributeOnCoordinate)
                            {
                                // The last axis seen with an account attribute is kept.
                                accountAttributeAxis = this.reportAxes[i];
                                accountAttributeCount++;
                                seenAccountAttributeOnCoordinate = true;
                            }
                            else if (pi.EntityType == EntityType.Level && !seenLevelOnCoordinate)
                            {
                                if (this.levelAxis is null)
                                {
                                    this.levelAxis = this.reportAxes[i];
                                }

                                levelCount++;
                                seenLevelOnCoordinate = true;
                            }
                            else if (pi.EntityType == EntityType.LevelAttribute && !seenLevelAttributeOnCoordinate)
                            {
                                levelAttributeAxis = this.reportAxes[i];
                                levelAttributeCount++;
                                seenLevelAttributeOnCoordinate = true;
                            }
                        }

                        // Every type on the first two axes is recorded, including those without a
                        // planning identity, so the conflict check sees all of them.
                        if (i < this.axisTypes.Length)
                        {
                            this.axisTypes[i].Add(type);
                        }
                    }
                }

                // An axis on which every coordinate carries account fixes the account axis, so no
                // later attribute-only axis can override it. For example, 3 coordinates with 3
                // accounts counted gives a fixed axis. Because accountCount is cumulative,
                // accounts on earlier axes are added to the total for this axis.
                if (this.accountAxis == this.reportAxes[i] && accountCount == coordinateCount)
                {
                    accountAxisIsFixed = true;
                }
                else
                {
                    // see if there is an axis with all account attributes - if so, account must be included on that axis and this axis
                    if (!accountAxisIsFixed && accountAttributeCount == coordinateCount && accountAttributeAxis is not null)
                    {
                        this.accountAxis = accountAttributeAxis;
                    }
                }

                // The same fixing rule as for account, applied to level.
                if (this.levelAxis == this.reportAxes[i] && levelCount == coordinateCount)
                {
                    levelAxisIsFixed = true;
                }
                else
                {
                    // see if there is an axis with all level attributes - if so, level must be included on that axis and this axis
                    if (!levelAxisIsFixed && levelAttributeCount == coordinateCount && levelAttributeAxis is not null)
                    {
                        this.levelAxis = levelAttributeAxis;
                    }
                }
            }

            // It's not valid to ask for the same element type on multiple axes (e.g., Office X on row axis, and Office Y on column axis)
            this.CheckConflictingTypes(this.axisTypes[0], this.axisTypes[1]);

            return ((this.timeAxis is not null) || this.DefaultsIncludeTime) &&
                ((this.accountAxis is not null) || this.DefaultsIncludeAccount) &&
                ((this.levelAxis is not null) || this.DefaultsIncludeLevel);
        }

        /// <summary>
        /// Adds one error message for each type found in both sets.
        /// </summary>
        private void CheckConflictingTypes(HashSet<ReportElementType> firstAxis, HashSet<ReportElementType> secondAxis)
        {
            foreach (var type in firstAxis)
            {
                if (secondAxis.Contains(type))
                {
                    this.resultBuilder.AddMessage(ResultMessageType.Error, string.Format(CultureInfo.CurrentCulture, Strings.ValueRequestSameTypeOnBothAxes, type.Name));
                }
            }
        }
    }
}
