/*
 * Signs a user in to a Cognito user pool with the SRP flow, swaps the resulting session for
 * temporary AWS credentials from an identity pool, and uses those credentials to build a signed
 * MQTT-over-WebSocket URL for an IoT host. SignInToCognito has to complete before GeSignedURL. The
 * signed URL is built from the access key, secret key and session token that sign-in stores in
 * static fields. Because these fields are static, every instance of the class shares them.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using awsiotmqttoverwebsocketswinapp.Model;
using System;
using System.Threading.Tasks;

using AuthFlowType = Amazon.CognitoIdentityProvider.AuthFlowType;
namespace mdaTool.Services
{
    public class CognitoService
    {
        static string _signedRequestUrl = null;
        /// <summary>
        /// Both the identity provider client and the identity pool credentials use this fixed
        /// region. GeSignedURL also passes its system name to the MQTT connection.
        /// </summary>
        static RegionEndpoint _region = RegionEndpoint.EUCentral1;
        static string _IdentityId = null;
        private static string _accessKey;
        private static string _secretKey;
        private static string _sessionToken;

        public CognitoService()
        {
        }

        /// <summary>
        /// Builds a session from an authentication result. The issue time is the local clock at the
        /// moment of the call, and expiry is that time plus ExpiresIn seconds, so ExpiresIn 3600
        /// gives an expiry one hour later. A non-empty override replaces the refresh token from the
        /// result.
        /// </summary>
        private static CognitoUserSession updateCognitoUserSession(AuthenticationResultType authResult,
            string refreshTokenOverride = null)
        {
            var accessToken = authResult.AccessToken;
            var idToken = authResult.IdToken;
            string refreshToken;
            var tokenIssued = DateTime.Now;
            if (!string.IsNullOrEmpty(refreshTokenOverride))
                refreshToken = refreshTokenOverride;
            else
                refreshToken = authResult.RefreshToken;
            var tokenExpires = tokenIssued.AddSeconds(authResult.ExpiresIn);
            var userSession = new CognitoUserSession(idToken, accessToken, refreshToken,
                tokenIssued, tokenExpires);
            return userSession;
        }

        private static async Task<CognitoAWSCredentials> SignInUserAndGetCredentials(
            string username, string password, string userPoolId, string appClientId, string identityPoolId)
        {
            // The user has no AWS keys yet, so the client is created with anonymous credentials
            // and its sign-in calls go unsigned.
            var provider = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), _region);
            var userPool = new CognitoUserPool(userPoolId, appClientId, provider);
            var user = new CognitoUser(username, appClientId, userPool, provider);
            var authRequest = new InitiateSrpAuthRequest()
            {
                Password = password,
            };
            AuthFlowResponse AuthResponse=null;
            try
              {
                AuthResponse = await user
                .StartWithSrpAuthAsync(authRequest);
              }
              
            catch (Exception ex)
               {
                Util.Log("Cognito Login Failed! : " + ex.Message);
               }
           
            // The user must hold these tokens before GetCognitoAWSCredentials can exchange them
            // with the identity pool.
            user.SessionTokens = updateCognitoUserSession(AuthResponse.AuthenticationResult);

            return user.GetCognitoAWSCredentials(identityPoolId, _region);
            
        }

        /// <summary>
        /// Returns the identity id on success. Any exception is logged and turns into an empty
        /// string, so callers must test for that value and not catch errors.
        /// </summary>
        public async Task<String> SignInToCognito(string username, string password, string userPoolId, string appClientId, string identityPoolId)
        {
            try
            {
                CognitoAWSCredentials cognitoAWSCredentials = await SignInUserAndGetCredentials(username, password, userPoolId, appClientId, identityPoolId);
                // These values are stored in static fields that GeSignedURL reads later.
                _accessKey = cognitoAWSCredentials.GetCredentials().AccessKey;
                _secretKey = cognitoAWSCredentials.GetCredentials().SecretKey;
                _sessionToken = cognitoAWSCredentials.GetCredentials().Token;
                _IdentityId = cognitoAWSCredentials.GetIdentityId();
                return _IdentityId;
            }
            catch (Exception ex)
            {
                Util.Log("SignInToCognito Failed: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the signed URL from whatever credentials the last sign-in stored. The URL is also
        /// kept in a static field.
        /// </summary>
        public String GeSignedURL(string iotHost)
        {
            var mqttConnection = new AwsMqttConnection
            {
                Host = iotHost,
                Region = _region.SystemName,
                AccessKey = _accessKey,
                SecretKey = _secretKey,
                SessionToken = _sessionToken
            };
            _signedRequestUrl = mqttConnection.SignRequestUrl();
            return _signedRequestUrl;
        }
    }
}
