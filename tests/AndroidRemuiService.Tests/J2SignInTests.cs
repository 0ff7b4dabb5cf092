/*
 * Tests sign-in and password change against a JobServer started with a JSON configuration. The
 * first test checks the failed-attempt countdown and that a successful sign-in replaces the launch
 * token with a new session, which the server records in its sessions.json. The second test checks
 * that a password-policy conflict is reported with the configured requirement text. A wrong old
 * password is rejected, and a valid change yields a new, refreshable session.
 */
using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults;
using Ixritec.ApplicationLayer.Core.Security.Strings;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J2SignInTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J2SignInTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task SignInReplacesTheLaunchTokenWithTheServerSessionAndWarnsOfTheLastAttempt()
        {
            using (var server = new JobServer(_fixture, "{\"MaxFailedAttempts\":3}"))
            {
                var manager = new AuthenticationManager();
                // Before any sign-in, the local token is the launch token and carries the
                // fixture's user.
                var launchToken = await manager.GetLocalToken();
                Assert.Equal(ApplicationLayerFixture.UserId, launchToken.UserInternalId);

                // With MaxFailedAttempts 3, the first wrong password only reports a wrong login.
                // The second reports that one attempt is left.
                Assert.Equal(AuthenticateStatus.WrongLoginOrPassword, (await manager.AuthenticateAsync(JobServer.Login, "wrong")).Status);
                Assert.Equal(AuthenticateStatus.LastAttemptLeft, (await manager.AuthenticateAsync(JobServer.Login, "wrong")).Status);
                // The correct password still succeeds after two failures, because the limit of 3
                // was not reached.
                Assert.Equal(AuthenticateStatus.Ok, (await manager.AuthenticateAsync(JobServer.Login, JobServer.Password)).Status);

                var token = await manager.GetLocalToken();
                Assert.NotEqual(launchToken.SessionId, token.SessionId);
                // The new session id must appear in the sessions.json under the server's data
                // folder in "security".
                Assert.Contains(token.SessionId.ToString(), File.ReadAllText(Path.Combine(server.DataFolder, "security", "sessions.json")));
            }
        }

        [Fact]
        public async Task ChangePasswordTellsTheBrokenPolicyRuleAndAValidOneStartsANewSession()
        {
            // The policy is active with a minimum length of 10, which the length message below is
            // formatted with.
            using (var server = new JobServer(_fixture, "{\"PasswordPolicyActive\":true,\"PasswordMinLength\":10}"))
            {
                var oldToken = await server.SignInAsync();
                // Each requirement and template gets a test string. The length text "at least {0}
                // characters" becomes "at least 10 characters" under this server's policy.
                var manager = new ChangePasswordManager(new PasswordPolicyStrings(
                    new AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate("{0}; {1}; {2}"),
                    new AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate("{0}; {1}"),
                    new AtLeastOneSpecificCharacterRequirement("{0}"),
                    new BothLengthAndHistoryRequirementsTemplate("{0}; {1}"),
                    new EitherLengthOrHistoryRequirementTemplate("{0}"),
                    new OneSpecialCharacterRequirement("special"),
                    new OneCapitalLetterRequirement("capital"),
                    new OneNumberRequirement("number"),
                    new LengthRequirement("at least {0} characters"),
                    new HistorySingularRequirement("not the last one"),
                    new HistoryPluralRequirement("not the last {0}")));

                // "Short1!" has a capital, a digit and a special character but only 7 characters.
                // The expected message is therefore the length text alone.
                var conflict = await manager.ChangePassword(JobServer.Password, "Short1!");
                Assert.Equal(ChangePasswordResultType.PasswordPolicyConflict, conflict.GetResultType());
                Assert.Equal("at least 10 characters", conflict.GetMessage());

                Assert.Equal(ChangePasswordResultType.WrongOldPassword, (await manager.ChangePassword("wrong", "LongEnough1!")).GetResultType());
                // "LongEnough1!" has 12 characters and passes. The change is expected to start a
                // new session.
                Assert.Equal(ChangePasswordResultType.Ok, (await manager.ChangePassword(JobServer.Password, "LongEnough1!")).GetResultType());
                // A fresh AuthenticationManager reads the stored token, so the new session is
                // visible outside the ChangePasswordManager.
                var newToken = await new AuthenticationManager().GetLocalToken();
                Assert.NotEqual(oldToken.SessionId, newToken.SessionId);
                Assert.Equal(RefreshTokenResultStatus.Ok, (await new AuthenticationManager().AttemptToRefreshToken()).Status);
            }
        }
    }
}
