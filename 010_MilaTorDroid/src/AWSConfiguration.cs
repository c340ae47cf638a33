using System;

namespace MilaTor.Droid
{
    /// <summary>
    /// The SNS settings MainApplication registers the push endpoint with, read from the environment:
    /// AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY and AWS_SNS_PLATFORM_ARN (the platform application
    /// the endpoints are created under). The defaults suit the stand-in SNS server.
    /// </summary>
    public static class AWSConfiguration
    {
        public static string AccessKeyId => Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID") ?? "standin";

        public static string SecretKey => Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY") ?? "standin";

        public static string PlatformArn => Environment.GetEnvironmentVariable("AWS_SNS_PLATFORM_ARN") ?? "arn:aws:sns:us-east-1:000000000000:app/GCM/MilaTor";
    }
}
