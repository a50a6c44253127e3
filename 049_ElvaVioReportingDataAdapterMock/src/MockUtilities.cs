/*
 * Supplies fixed mock data for the adapter: lazily built lists of data instances, two instance
 * properties with their values, and connection checks that test the start of the data source URI.
 * GetDataInstanceResult pairs the caller's instance list, or the default list when none is given,
 * with the Effective Date and Color properties. Each Lazy field builds its array on first access
 * and returns that same array afterwards. The three instance lists share id, name and adapter id.
 * They differ only in their extra constructor arguments and their session timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public static class MockUtilities
    {
        #region Constants
        /// <summary>
        /// Same text as the name given to every mock instance below.
        /// </summary>
        public const string LabelName = "North America";
        public const string DataAdapterName = "Mock data adapter";
        /// <summary>
        /// Adapter id passed to each mock instance, so all of them report adapter 0.
        /// </summary>
        public const short DataAdapterId = 0;
        #endregion

        /// <summary>
        /// Names the two properties that GetDataInstanceResult builds.
        /// </summary>
        public enum MockInstanceProperty
        {
            EffectiveDate,
            Color
        }

        public static IEnumerable<DataInstance> DataInstances => dataInstances.Value;
        public static IEnumerable<DataInstance> NoLabelDataInstances => noLabeldataInstances.Value;
        public static IEnumerable<DataInstance> SessionTestDataInstances => sessionTestDataInstances.Value;

        public static DataInstanceResult GetDataInstanceResult(IEnumerable<DataInstance> dataInstance, bool includeProperties = true)
        {
            // When IsNullOrEmpty holds for the argument, the result uses the single default North
            // America instance.
            if (dataInstance.IsNullOrEmpty())
            {
                dataInstance = MockUtilities.DataInstances;
            }
            // Both properties take the id of the first default instance, which is 1, even when the
            // caller passes a different list.
            var effectiveDateProperty = new InstanceProperty(
                MockInstancePropertyIdentity.EffectiveDateIdentity,
                "Effective Date",
                MockUtilities.DataInstances.First().Id,
                effectiveDateInstancePropertyValues.Value);
            var colorProperty = new InstanceProperty(
                MockInstancePropertyIdentity.ColorIdentity,
                "Color",
                MockUtilities.DataInstances.First().Id,
                colorInstancePropertyValues.Value);

            var properties = new[]
            {
                effectiveDateProperty,
                colorProperty
            };
            // With includeProperties false, the result gets null rather than an empty array.
            return new DataInstanceResult(dataInstance, includeProperties ? properties : null);
        }

        public static bool IsSessionTestConnection(this ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            return connectionInfo.DataSourceUri.ToString().StartsWith("http://Session.Test.Now", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNonUniqueTestConnection(this ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            // Same case-insensitive prefix test as IsSessionTestConnection, against a different
            // host.
            return connectionInfo.DataSourceUri.ToString().StartsWith("http://www.nonuniquetype.com", StringComparison.OrdinalIgnoreCase);
        }

        #region Test data
        /// <summary>
        /// Default list: one instance with id 1 and a 60-minute session timeout.
        /// </summary>
        private static readonly Lazy<IEnumerable<DataInstance>> dataInstances =
                    new Lazy<IEnumerable<DataInstance>>(() =>
                    {
                        return new MockDataInstance[]
                            {
                            new MockDataInstance(new DataInstanceIdentity(1), "North America", DataAdapterId)
                            {
                                SessionTimeout = TimeSpan.FromMinutes(60)
                            }
                            };
                    });

        private static readonly Lazy<IEnumerable<DataInstance>> noLabeldataInstances =
            new Lazy<IEnumerable<DataInstance>>(() =>
            {
                // Same instance as the default list, but it passes false and true for the two
                // extra constructor arguments.
                return new MockDataInstance[]
                    {
                        new MockDataInstance(
                            new DataInstanceIdentity(1),
                            "North America",
                            DataAdapterId,
                            false,
                            true)
                        {
                            SessionTimeout = TimeSpan.FromMinutes(60)
                        }
                    };
            });

        private static readonly Lazy<IEnumerable<DataInstance>> sessionTestDataInstances =
                    new Lazy<IEnumerable<DataInstance>>(() =>
                    {
                        return new MockDataInstance[]
                            {
                            new MockDataInstance(new DataInstanceIdentity(1), "North America", DataAdapterId)
                            {
                                // Timeout of 150 milliseconds instead of 60 minutes; otherwise
                                // identical to the default list.
                                SessionTimeout = TimeSpan.FromMilliseconds(150)
                            }
                            };
                    });

        private static readonly Lazy<IEnumerable<InstancePropertyValue>> effectiveDateInstancePropertyValues =
            new Lazy<IEnumerable<InstancePropertyValue>>(() =>
            {
                // Two effective date values. Only the second passes true as its last argument, and
                // its display text names the current date.
                return new[]
                {
                    new InstancePropertyValue(new MockInstancePropertyValueIdentity(MockInstancePropertyIdentity.EffectiveDateIdentity, "2022-08-17-07:00"), "2022-08-17", "2022-08-17-07:00", false),
                    new InstancePropertyValue(new MockInstancePropertyValueIdentity(MockInstancePropertyIdentity.EffectiveDateIdentity, "5865c367f69e1000093951ccc3820000"), "Current Date (2022-09-10)", "2022-09-10-07:00", true),
                };
            });

        private static readonly Lazy<IEnumerable<InstancePropertyValue>> colorInstancePropertyValues =
        new Lazy<IEnumerable<InstancePropertyValue>>(() =>
        {
            // Two color values, built the same way as the effective dates; again only the second
            // passes true as its last argument.
            return new[]
            {
                    new InstancePropertyValue(new MockInstancePropertyValueIdentity(MockInstancePropertyIdentity.ColorIdentity, "color1"), "Color 1", "color1", false),
                    new InstancePropertyValue(new MockInstancePropertyValueIdentity(MockInstancePropertyIdentity.ColorIdentity, "color2"), "Color 2", "color2", true),
            };
        });
        #endregion
    }
}
