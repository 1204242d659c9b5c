// Stand-in for the AWS Cognito sign-in packages (AWSSDK.CognitoIdentityProvider,
// AWSSDK.CognitoIdentity, Amazon.Extensions.CognitoAuthentication), which are not served here.
// A sign-in service is not rebuilt: these types hold the values Services/CognitoService.cs passes,
// and every sign-in refuses, so SignInToCognito answers its failure value "".
namespace Amazon
{
    public class RegionEndpoint
    {
        public static readonly RegionEndpoint EUCentral1 = new RegionEndpoint("eu-central-1");

        private RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public string SystemName { get; }
    }
}

namespace Amazon.Runtime
{
    public class AnonymousAWSCredentials
    {
    }

    public class ImmutableCredentials
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string Token { get; set; }
    }
}

namespace Amazon.CognitoIdentityProvider
{
    public enum AuthFlowType
    {
        USER_SRP_AUTH
    }

    public class AmazonCognitoIdentityProviderClient
    {
        public AmazonCognitoIdentityProviderClient(Amazon.Runtime.AnonymousAWSCredentials credentials, RegionEndpoint region)
        {
        }
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials
    {
        public Amazon.Runtime.ImmutableCredentials GetCredentials()
        {
            // Always throws here, unlike the AWS SDK, where this and GetIdentityId fetch
            // credentials and the identity id from the Cognito identity pool.
            throw new InvalidOperationException("No Cognito identity pool in this build.");
        }

        public string GetIdentityId()
        {
            throw new InvalidOperationException("No Cognito identity pool in this build.");
        }
    }
}

namespace Amazon.Extensions.CognitoAuthentication
{
    using Amazon.CognitoIdentity;
    using Amazon.CognitoIdentityProvider;
    using Amazon.CognitoIdentityProvider.Model;

    public class CognitoUserPool
    {
        public CognitoUserPool(string userPoolId, string appClientId, AmazonCognitoIdentityProviderClient provider)
        {
        }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class AuthFlowResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class CognitoUserSession
    {
        public CognitoUserSession(string idToken, string accessToken, string refreshToken, DateTime issuedTime, DateTime expirationTime)
        {
        }
    }

    public class CognitoUser
    {
        public CognitoUser(string userId, string clientId, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider)
        {
        }

        public CognitoUserSession SessionTokens { get; set; }

        public Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest request)
        {
            // Always faults here; the SDK runs the SRP flow against the user pool and returns its
            // tokens.
            return Task.FromException<AuthFlowResponse>(new InvalidOperationException("No Cognito sign-in service in this build."));
        }

        public CognitoAWSCredentials GetCognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            // Ignores the pool id and region, which the SDK binds the credentials to.
            return new CognitoAWSCredentials();
        }
    }
}
