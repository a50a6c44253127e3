/*
 * Holds an assignable-plan column item whose only extra content is a list of plans. Reading fills
 * Plans from plan elements under a "tree" child. Writing emits that tree only when there is at
 * least one plan, with the shared column framing handled by ColumnItem.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    public class AssignablePlan : ColumnItem
    {
        private const string TreeElementName = "tree";
        private const string PlanElementName = "plan";

        public override string RootElementName => "assignable-plan";

        public static AssignablePlan FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            AssignablePlan assignablePlan = new AssignablePlan();
            // ColumnItem.InitializeFromXElement is expected to call back into
            // InitializeItemFromXElement for the plan list.
            ColumnItem.InitializeFromXElement(assignablePlan, element);

            return assignablePlan;
        }

        protected override void InitializeItemFromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // If there is no "tree" child, the ?. yields null and an empty
            // sequence is used instead, so no plans are read.
            foreach (var planElement in element.Element(TreeElementName)?.Elements(PlanElementName) ?? new XElement[0])
            {
                Plans.Add(PlanValue.FromXElement(planElement));
            }
        }

        protected override void WriteItemXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // With no plans, no "tree" element is written at all, which reads back as an empty
            // Plans list.
            if (Plans.Count > 0)
            {
                writer.WriteEnumerable(this.Plans, TreeElementName, PlanElementName);
            }
        }

        public Collection<PlanValue> Plans { get; } = new Collection<PlanValue>();
    }
}
