using Common.Configuration;
using Common.Error;
using Common.Utility;
using System;
using System.Linq;

namespace TrainingSystem.Domain.Configuration
{
    public class TrainingKeyValues : BaseKeyValues
    {

        /// <summary>
        /// Throws through validation rather than returning null when the system was not
        /// initialised, so every setting below fails loudly before configuration is loaded.
        /// </summary>
        public static TrainingKeyValues Inst
        {
            get
            {
                var ret = GetInstance<TrainingKeyValues>();
                Validation.Ck(v =>
                {
                    v.Null("The TrainingKeyValues are null and may not set properly. Check to make sure the system initialized properly.", ret);
                });
                return ret;
            }
        }

        [FeatureToggle("Used for authentication feature, all activities around authenticating users for use.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum AuthenticationFT => Inst.FT("Authentication");

        [FeatureToggle("Used for authorization feature, all activities around authorizing users for use.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum AuthorizationFT => Inst.FT("Authorization");

        [FeatureToggle("Used for customization feature, all activities around customizing courses.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum CustomizationFT => Inst.FT("Customization");

        [FeatureToggle("Used for evaluation feature, all activities around grading/evaluation of students.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum EvaluationScoringFT => Inst.FT("EvaluationScoring");

        [FeatureToggle("Used for job function feature, all activities around handling job functions.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum JobFunctionFT => Inst.FT("JobFunction");

        [FeatureToggle("Used for setting the messaging feature, messages between enrolled student and coordinator.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum MessagingFT => Inst.FT("Messaging");

        [FeatureToggle("Used for setting the setup training feature, creating/modifying training.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum SetupTrainingFT => Inst.FT("SetupTraining");

        [FeatureToggle("Used for setting the training feature, all activities around training.")]
        public static ConfigurationConstants.FeaturetoggleSettingEnum TrainingFT => Inst.FT("Training");

        /// <summary>
        /// Unlike the switches above, this one carries no FeatureToggle attribute.
        /// </summary>
        public static ConfigurationConstants.FeaturetoggleSettingEnum FileFT => Inst.FT("File");



        /// <summary>
        /// Scenario to use (if desired) for non-production runtime such as staging, demo, development, test etc.
        /// </summary>
        public static string MockScenarioToUse => Inst.GetVal("MockScenario").StringValue;


        /// <summary>
        /// Used when calling the split.io check feature/function endpoint. Use isn't just used for Security
        /// </summary>
        public static string SplitIOApiKey => Inst.GetVal(nameof(SplitIOApiKey)).StringValue;

        /// <summary>
        /// The connection string to the system auth database
        /// </summary>
        public static string AuthDBConnString => Inst.GetVal(nameof(AuthDBConnString)).StringValue;

        /// <summary>
        /// System wide which database connection string source to use for the training center. (enterprise environment controlled)
        /// </summary>
        public static string TrainingCenterDBConnString => Inst.GetVal(nameof(TrainingCenterDBConnString)).StringValue;

        /// <summary>
        /// System wide which database connection string source to use for the ipc that is shared amongst the suite of applications.
        /// </summary>
        public static string IPCSharedDBConnString => Inst.GetVal(nameof(IPCSharedDBConnString)).StringValue;
        /// <summary>
        /// What is the base url for the course preview image store (For Documents). This will vary from environment to environment
        /// </summary>
        public static string CoursePreviewImageBaseUrl => Inst.GetVal("CoursePreviewImageBaseUrl").StringValue;

        /// <summary>
        /// What is the base url for the user guides? This will vary from environment to environment
        /// </summary>
        public static string UserGuidesBaseUrl => Inst.GetVal("UserGuidesBaseUrl").StringValue;
        

        /// <summary>
        /// What URL do we use to get the InternalContentSearchRequestUrl?
        /// </summary>
        public static string InternalContentSearchRequestUrl => Inst.GetVal("InternalContentSearchRequestUrl").StringValue;

        /// <summary>
        /// The apiKey for the InternalContentSearchRequestUrl from AWS SSM
        /// </summary>
        public static string InternalContentSearchRequestApiKey => Inst.GetVal("InternalContentSearchRequestApiKey").StringValue;

        /// <summary>
        /// Should we use ssl or non-ssl when contacting out token service/security server.
        /// </summary>
        public static bool UseSSLOnIDServer => Inst.HasKey(nameof(UseSSLOnIDServer)) && Inst.GetVal(nameof(UseSSLOnIDServer)).BoolValue;

        /// <summary>
        /// The signing key to use when generating an auth token
        /// </summary>
        public static string AuthTokenSigningKey => Inst.GetVal(nameof(AuthTokenSigningKey)).StringValue;

        /// <summary>
        /// Do we want to allow someone to click remember t.his browser which extends their login?
        /// </summary>
        public static bool AllowRememberLogin => Inst.GetVal("AllowRememberLogin").BoolValue;

        /// <summary>
        /// How long (in seconds) a remembered login lasts.
        /// </summary>
        public static int RememberMeLoginDurationInSeconds => Inst.GetVal("RememberMeLoginDurationInSeconds").IntValue;
        
        /// <summary>
        /// The fully qualified url to use when contacting our security token service/server.
        /// Installations running identity server MAY place all systems behind one URL location and port, while other
        /// installations may facilitate all applications/services on different servers.
        /// The SecurityTokenServer URL and Port is the lookup location for any security/network information such as
        /// registration urls, user profile information etc.
        /// </summary>
        public static Uri SecurityTokenServerUrl
        {
            get
            {
                var ret = SecurityTokenServer;
                if (Inst.HasKey(nameof(SecurityTokenServerPort)))
                {
                    ret = $"{ret}:{SecurityTokenServerPort}";
                }
                // Throws UriFormatException if SecurityTokenServer is not an absolute URI, so a
                // bad value fails here rather than at the first request.
                return new Uri(ret);
            }
        }

        /// <summary>
        /// The base url for where to find (resolve) our token security server (usually accompanied by an IDServerPort).
        /// </summary>
        public static string SecurityTokenServer => Inst.GetVal(nameof(SecurityTokenServer)).StringValue;

        /// <summary>
        /// The IDSever Port to determine which configuration to use (if applicable). <see cref="SecurityTokenServerUrl"/>
        /// </summary>
        public static int SecurityTokenServerPort => Inst.GetVal(nameof(SecurityTokenServerPort)).IntValue;

        /// <summary>
        /// The IDServerTokenValidationPort specified on the endpoint we use to validate a token.
        /// </summary>
        public static int SecurityTokenServerTokenValidationPort => Inst.GetVal(nameof(SecurityTokenServerTokenValidationPort)).IntValue;

        /// <summary>
        /// The file name (in which path is discoverable) where the cert for this server is (or in this case, ours issued to the security token service
        /// This is usually a CER since its a public key... the primary key is usually located on the security token service. This is used for public/private key
        /// communication protocol.
        /// SecurityTokenServer.Url (host name) is what this cert is matched against and must match at this time.
        /// </summary>
        public static string SecretTokenServerCertificateFilename => Inst.GetVal(nameof(SecretTokenServerCertificateFilename)).StringValue;

        /// <summary>
        /// The file name (in which path is discoverable) where the signing cert for this server is (or in this case, ours issued to the security token service
        /// This is usually a CER since its a public key... the primary key is usually located on the security token service. This is used for public/private key
        /// communication protocol.
        /// </summary>
        public static string SecretTokenServerSigningCertificate => Inst.GetVal("IDServerSigningCert").StringValue;

        /// <summary>
        /// The file name (in which path is discoverable) where the SSL cert for this server is (or in this case, ours issued to the security token service
        /// This is usually a CER since its a public key... the primary key is usually located on the security token service. This is used for public/private key
        /// communication protocol.
        /// </summary>
        public static string SecretTokenServerSSLCertificate => Inst.GetVal("IDServerSSLCert").StringValue;

        /// <summary>
        /// The password for the file (<see cref="SecretTokenServerCertificateFilename"/>)
        /// </summary>

        public static string SecretTokenServerCertificateFilenamePassword => Inst.GetVal(nameof(SecretTokenServerCertificateFilenamePassword)).StringValue;


        /// <summary>
        /// The fully qualified url to use when contacting our Training service.
        /// The seperation was added to facilitate port forwarding when needed.
        /// </summary>
        public static Uri TrainingServerUrl
        {
            get
            {
                var ret = TrainingServer;
                if (Inst.HasKey(nameof(TrainingServerPort)))
                {
                    ret = $"{ret}:{TrainingServerPort}";
                }
                return new Uri(ret);
            }
        }

        /// <summary>
        /// The base url for where to find (resolve) our security server (usually accompanied by an security port).
        /// </summary>
        public static string TrainingServer => Inst.GetVal(nameof(TrainingServer)).StringValue;

        /// <summary>
        /// The security Port to determine which configuration to use (if applicable). 
        /// </summary>
        public static int TrainingServerPort => Inst.GetVal(nameof(TrainingServerPort)).IntValue;

        /// <summary>
        /// The file name (in which path is discoverable) where the cert for this server is (or in this case, ours issued to the Training service
        /// This is usually a CER since its a public key... the primary key is usually located on the Training service. This is used for public/private key
        /// communication protocol.
        /// TrainingServer.Url (host name) is what this cert is matched against and must match at this time.
        /// </summary>
        public static string TrainingServerCertificateFilename => Inst.GetVal(nameof(TrainingServerCertificateFilename)).StringValue;

        /// <summary>
        /// The password for the file (<see cref="TrainingServerCertificateFilename"/>)
        /// </summary>
        public static string TrainingServerCertificateFilenamePassword => Inst.GetVal(nameof(TrainingServerCertificateFilenamePassword)).StringValue;

        /// <summary>
        /// The file name of the mobile DB file (MobileDB.sqlite) - this is a static data file delivered with each mobilized app.
        /// </summary>
        public static string MobileDBFileName => Inst.GetVal(nameof(MobileDBFileName)).StringValue;

        /// <summary>
        /// The AWS Cognito User Pool ID
        /// </summary>
        public static string CognitoUserPoolId => Inst.GetVal("CognitoUserPoolId").StringValue;
        /// <summary>
        /// The properties here read their keys straight away with no HasKey guard, so what a
        /// missing key returns depends on GetVal.
        /// </summary>
        public static string CognitoClientId => Inst.GetVal("CognitoClientId").StringValue;
        public static string CognitoFlowTypeStr => Inst.GetVal("CognitoFlowType").StringValue;
        public static string CognitoAwsRegionStr => Inst.GetVal("CognitoAwsRegion").StringValue;
        public static string SecretManagerRegionStr => Inst.GetVal("SecretManagerRegion").StringValue;
        public static string CloudWatchRegionStr => Inst.GetVal("CloudWatchRegion").StringValue;
        public static string S3RegionStr => Inst.GetVal("S3Region").StringValue;
        /// <summary>
        /// The key name includes the "Str" suffix, unlike the other region keys.
        /// </summary>
        public static string NotificationRegionStr => Inst.GetVal("NotificationRegionStr").StringValue;
        public static string AwsAccessKey => Inst.GetVal("AwsAccessKey").StringValue;
        public static string AwsSecret => Inst.GetVal("AwsSecret").StringValue;


        #region LDAP

        /// <summary>
        /// The ldap directory to check (system wide)
        /// </summary>
        public static string LDAPBaseDirectory => Inst.GetVal("LDAPBaseDirectory").StringValue;

        /// <summary>
        /// ldap search user domain if any is needed
        /// </summary>
        public static string LDAPSearchUserDomain => Inst.GetVal("LDAPSearchUserDomain").StringValue;

        /// <summary>
        /// Usually just specifies "people" for an ldap directory so we can discover the people in the directory for that system-wide ldap directory
        /// </summary>
        public static string LDAPUserDirectory => Inst.GetVal("LDAPUserDirectory").StringValue;
        #endregion

        /// <summary>
        /// Training s3 buckets, comma delimited (for file services)
        /// </summary>
        public static string TrainingS3BucketsCommaDelimed => Inst.GetVal("TrainingS3BucketsCommaDelimed").StringValue;

        /// <summary>
        /// The key to use when reading encrypted configuration files in webservice (Files usually end .ix*.json.ENC) and decrypting
        /// key/pair structured symmetrically encrypted configuration files.
        /// Do not use our default key, create your own. <see cref="UtilityConstants.DEFAULT_ENCRYPT_DECRYPT_KEY"/>
        /// Key Length 128 to 256 bytes.
        /// </summary>
        public static char[] EncryptDecryptKey 
        {
            // A configured key always overrides the built-in default, and the value is used
            // exactly as stored, with no length check.
            get {
                char[] charArr = UtilityConstants.DEFAULT_ENCRYPT_DECRYPT_KEY;
                if (Inst.HasKey("EncryptDecryptKey")) {
                    charArr = Inst.GetVal("EncryptDecryptKey").StringValue.ToCharArray();
                }
                
                return charArr; 
            }
        }

        /// <summary>
        /// The Cloudfront distribution endpoint for our course content
        /// </summary>
        public static string CourseValueCyririoAreaUri 
        {
            get {
                var url = Inst.GetVal("CourseValueCyririoAreaUri").StringValue;
                if (!string.IsNullOrEmpty(url) && !url.EndsWith("/"))
                {
                    url += "/";
                }
                return url;
            }
        }

        /// <summary>
        /// The Cyririo API Url is hosted and different based on the customer cyririo account
        /// We will (as its universally typical) append a '/' if you forgot.
        /// </summary>
        public static string CyririoAPIUrl {
            get
            {
                var url = Inst.GetVal("CyririoAPIUrl").StringValue;
                if (!string.IsNullOrEmpty(url) && !url.EndsWith("/"))
                {
                    url += "/";
                }
                return url;
            }
        }

        /// <summary>
        /// The username for the CyririoAPIUrl (Your Account User Name)
        /// </summary>
        public static string CyririoAPIUsername => Inst.GetVal("CyririoAPIUsername").StringValue;

        /// <summary>
        /// The Cyririo multi-tenant id, each hosted credential/api operates under a tenant id no matter what (defaults to 'default').
        /// </summary>

        public static string CyririoTenant
        {
            get
            {
                // "default" is used only when the key is absent; a key that is present but empty
                // still returns its own value.
                var tenant = "default";
                if (Inst.HasKey("CyririoTenant"))                {
                    tenant = Inst.GetVal("CyririoTenant").StringValue;
                }
                return tenant;
            }
        }

        /// <summary>
        /// The password for the CyririoAPIUrl (Your Account Password)
        /// </summary>
        public static string CyririoAPIPassword => Inst.GetVal("CyririoAPIPassword").StringValue;

        /// <summary>
        /// The fully qualified area URI to use with our ScormEngineService (RPC) (Add new group)
        /// </summary>
        public static string GroupAreaUri 
        {
            get {
                // Same slash rule as the other area URIs, so a null or empty value passes through
                // and is never turned into "/".
                var url = Inst.GetVal("GroupAreaUri").StringValue;
                if (!string.IsNullOrEmpty(url) && !url.EndsWith("/"))
                {
                    url += "/";
                }
                return url;
            }
        }

        /// <summary>
        /// The URL for our SSM queue for our emailing solution.
        /// </summary>
        public static string AWSEmailQueueURL => Inst.GetVal("AWSEmailQueueURL").StringValue;

        #region Scorm Engine
        /// <summary>
        /// The URL to our scorm engine server(if reverse proxy will be removed in 3.12)
        /// </summary>
        public static string ScormEngineURL => Inst.GetVal("ScormEngineURL").StringValue;

        #endregion
        /// <summary>
        /// re Entity Framework Options, do you want to see detailed/extra SQL error info?
        /// </summary>
        public static bool DetailedSQLErrors => Inst.HasKey("DetailedSQLErrors") && Inst.GetVal("DetailedSQLErrors").BoolValue;

        /// <summary>
        /// re Entity Framework Options, do you want sensitive data (such as parameter values) logged?
        /// </summary>
        public static bool SQLSensitiveDataLogging => Inst.HasKey("SQLSensitiveDataLogging") && Inst.GetVal("SQLSensitiveDataLogging").BoolValue;
        

    }
}
