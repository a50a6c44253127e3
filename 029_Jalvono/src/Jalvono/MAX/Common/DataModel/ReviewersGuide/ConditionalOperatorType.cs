/*
 * Joins filter conditions with And, which is 0 and the default, or with Or.
 */
namespace Jalvono.MAX.Common.DataModel.ReviewersGuide {
    public enum ConditionalOperatorType {
        And = 0,
        Or = 1
    }
}
