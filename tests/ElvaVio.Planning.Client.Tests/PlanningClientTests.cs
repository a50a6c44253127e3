/*
 * Checks PlanningClient against two kinds of answer: the PlanningServiceProcess fixture, reached
 * at its ApiUrl, for real version and level exports and a refused password, and AnsweringFactory,
 * whose handler answers every request with one fixed XML body, for mapping a failed answer's
 * message key to an exception type. Two more tests need no client at all: one reads an
 * AffordanceResponse from JSON and one serializes a LevelRequest to XML.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using Xunit;

namespace ElvaVio.Planning.Client.Tests
{
    /// <summary>
    /// The planning client as the service adapter uses it: XML calls to the service and the
    /// service's answers read back into the client model.
    /// </summary>
    public class PlanningClientTests : IClassFixture<PlanningServiceProcess>
    {
        /// <summary>
        /// xUnit creates one PlanningServiceProcess for all tests of the class and passes it into
        /// each test instance.
        /// </summary>
        private readonly PlanningServiceProcess service;

        public PlanningClientTests(PlanningServiceProcess service)
        {
            this.service = service;
        }

        [Fact]
        public async Task ExportsReadTheServiceModelTrees()
        {
            // This overload also takes a number and an InstanceInfo, which the other client
            // constructions below leave out.
            var client = new PlanningClient(this.service.ApiUrl, new UserCredential("planner@example.test", "plan-2025"), new Customization(), 0, new InstanceInfo("DEMO"), new HttpClientFactory());

            VersionResponse versions = await client.SubmitAsync(new VersionRequest(), CancellationToken.None);
            LevelResponse levels = await client.SubmitAsync(new LevelRequest(), CancellationToken.None);

            Assert.True(versions.Success);
            Assert.Equal(new[] { "Actuals", "Plans" }, versions.Output.Versions.Select(v => v.Name));
            // Versions[1] is Plans, so this is the first version nested under Plans.
            Version budget = versions.Output.Versions[1].Versions[0];
            Assert.Equal(("2", "Budget 2026", VersionType.Planning, true), (budget.Id, budget.Name, budget.VersionType, budget.IsDefaultVersion));
            Assert.Equal(("FY2026", "FY2026", "FY2026"), (budget.StartVersion, budget.EndVersion, budget.StartScroll));
            Assert.True(versions.Output.Versions[0].IsActualsVersion);

            // Assert.Single fails unless exactly one top level comes back, and returns it.
            Level top = Assert.Single(levels.Output.Levels);
            Assert.True(top.IsTopLevelHierarchy);
            // Levels[1] is the second child of the top level; its own children are the two plants,
            // and the second of them carries the currency.
            Assert.Equal(new[] { "Plant North", "Plant South" }, top.Levels[1].Levels.Select(l => l.Name));
            Assert.Equal("EUR", top.Levels[1].Levels[1].Currency);
        }

        [Theory]
        [InlineData("ERROR", "invalid-credentials", typeof(PlanningAuthenticationException))]
        [InlineData("ERROR", "error-authorization-failure", typeof(PlanningAuthorizationException))]
        [InlineData("ERROR", "illegal-api-version", typeof(PlanningVersionException))]
        [InlineData("ERROR", "maxSecuredDimFilterCombinationsReached", typeof(MaxSecuredFiltersExceededException))]
        [InlineData("ERROR", "any-other-key", typeof(PlanningClientException))]
        [InlineData("INFO", "only-information", typeof(PlanningClientException))]
        public async Task FailedAnswersBecomeTheExceptionTheirMessageKeyNames(string type, string key, Type expected)
        {
            // A failed answer with one message whose type and key come from the row; its values
            // 3,120 are checked below for the secured-filters case.
            string answer = "<response success=\"false\"><messages><message type=\"" + type + "\" key=\"" + key + "\" values=\"3,120\">Refused.</message></messages></response>";
            // No connection to this address is made: AnsweringFactory's handler returns the answer
            // without sending the request.
            var client = new PlanningClient(new Uri("http://127.0.0.1:1/api/v1"), new TokenCredential("ticket"), new Customization(), new AnsweringFactory(answer));

            // ThrowsAnyAsync also accepts subclasses, so the exact type is compared next; in the
            // INFO row and the any-other-key row it must be PlanningClientException itself.
            Exception exception = await Assert.ThrowsAnyAsync<PlanningClientException>(() => client.SubmitAsync(new VersionRequest(), CancellationToken.None));

            Assert.Equal(expected, exception.GetType());
            if (exception is MaxSecuredFiltersExceededException)
            {
                // The values attribute comes back split at its comma into the two Data entries.
                Assert.Equal(("3", "120"), ((string)exception.Data["SecuredDimensions"], (string)exception.Data["Combinations"]));
            }
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedByTheServiceAsAnAuthenticationFailure()
        {
            var client = new PlanningClient(this.service.ApiUrl, new UserCredential("planner@example.test", "wrong"), new Customization(), new HttpClientFactory());

            var exception = await Assert.ThrowsAsync<PlanningAuthenticationException>(() => client.SubmitAsync(new VersionRequest(), CancellationToken.None));

            // The service answers a wrong password with the key error-authentication-failure, and
            // that key also becomes a PlanningAuthenticationException, like invalid-credentials in
            // the row test.
            Assert.Equal("error-authentication-failure", exception.MessageKey);
        }

        [Fact]
        public async Task AClientWithoutRequestCustomizationsSendsItsCalls()
        {
            string answer = "<response success=\"false\"><messages><message type=\"ERROR\" key=\"invalid-credentials\">Refused.</message></messages></response>";
            // Passes null for the IRequestCustomization; the call must still reach the handler and
            // its answer still map to PlanningAuthenticationException.
            var client = new PlanningClient(new Uri("http://127.0.0.1:1/api/v1"), new TokenCredential("ticket"), null, new AnsweringFactory(answer));

            await Assert.ThrowsAsync<PlanningAuthenticationException>(() => client.SubmitAsync(new VersionRequest(), CancellationToken.None));
        }

        [Fact]
        public void PropertiesInsideAnUnreadValueAreNotTakenAsTheAnswersOwn()
        {
            // The error property sits inside the owner object, so it must not count as the
            // answer's own error: Success stays true and Messages empty.
            var response = System.Text.Json.JsonSerializer.Deserialize<AffordanceResponse>("{\"owner\":{\"error\":\"none\"},\"affordances\":[\"edit\"]}");

            Assert.True(response.Success);
            Assert.Empty(response.Messages);
            Assert.Equal(new[] { "edit" }, response.Affordances);
        }

        [Fact]
        public void ALevelIncludeLeftAloneAsksForTheLevelAttributes()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Only Uncategorized is set on the include; the other include settings keep their
                // defaults.
                XmlRequestSerializer.Serialize(stream, new LevelRequest { Include = new LevelInclude { Uncategorized = true } });

                Assert.DoesNotContain("attributes=\"false\"", Encoding.UTF8.GetString(stream.ToArray()));
            }
        }

        private sealed class Customization : IRequestCustomization
        {
            public NameValueCollection CustomHeaders { get; } = new NameValueCollection();

            public bool EnableBearerAuthentication => false;

            public string GetUriOverridePath<TResponse>(Request<TResponse> request, Uri requestUri) where TResponse : Response => null;

            public string GetUriOverrideQuery<TResponse>(Request<TResponse> request, string instanceId) where TResponse : Response => null;
        }

        /// <summary>
        /// Hands out clients whose every call gets the given XML answer.
        /// </summary>
        private sealed class AnsweringFactory : IHttpClientFactory
        {
            private readonly string answer;

            public AnsweringFactory(string answer)
            {
                this.answer = answer;
            }

            public HttpClient CreateClient(string name) => new HttpClient(new Handler(this.answer));

            private sealed class Handler : HttpMessageHandler
            {
                private readonly string answer;

                public Handler(string answer)
                {
                    this.answer = answer;
                }

                protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                {
                    // Every request gets status 200 with the same UTF-8 XML body, so a failure can
                    // come only from success="false" in the body.
                    return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(this.answer, Encoding.UTF8, "application/xml") });
                }
            }
        }
    }
}
