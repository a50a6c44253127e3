/*
 * Copies the id, name, currency code and currency precision of a PlanValue into private fields
 * once, at construction, and exposes them through read-only properties.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using ElvaVio.Planning.Client.ExcelPlanning;

    public class APPlan
    {
        public int id { get { return m_id; } }
        public string name { get { return m_name; } }
        public string currencyCode { get { return m_currencyCode; } }
        public int currencyPrecision { get { return m_currencyPrecision; } }

        private int m_id;
        private string m_name;
        private string m_currencyCode;
        private int m_currencyPrecision;

        public APPlan(PlanValue plan)
        {
            // A null source is rejected here, so the properties never read from a missing plan.
            if(plan == null)
            {
                throw new System.ArgumentNullException(nameof(plan));
            }

            this.m_id = plan.Id;
            this.m_name = plan.Name;
            this.m_currencyCode = plan.CurrencyCode;
            this.m_currencyPrecision = plan.CurrencyPrecision;
        }
    }
}
