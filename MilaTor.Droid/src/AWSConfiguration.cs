namespace MilaTor.Droid
{
    /// <summary>
    /// Stand-in values for the SNS settings MainApplication registers the push endpoint with: the
    /// access key, its secret and the platform application the endpoints are created under, as the
    /// stand-in SNS server takes them.
    /// </summary>
    public static class AWSConfiguration
    {
        public const string AccessKeyId = "standin";

        public const string SecretKey = "standin";

        public const string PlatformArn = "arn:aws:sns:us-east-1:000000000000:app/GCM/MilaTor";
    }
}
