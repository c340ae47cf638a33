namespace TrainingSystem.Domain.Configuration {
    using System.IO;
    
    
    /// <summary>
    ///   Resource class for the encrypted AWS IAM settings, the file "AWSIAM_config.json.asym" embedded
    ///   beside this class (see the project file). The encrypted file is not part of the repository; while
    ///   it is absent the resource reads as an empty array.
    /// </summary>
    public class AWSIAM {
        
        internal AWSIAM() {
        }
        
        /// <summary>
        ///   Looks up the resource of type System.Byte[].
        /// </summary>
        public static byte[] AWSIAM_config_json_asym {
            get {
                using (Stream stream = typeof(AWSIAM).Assembly.GetManifestResourceStream("TrainingSystem.Domain.Configuration.AWSIAM_config.json.asym")) {
                    if (stream == null) {
                        return new byte[0];
                    }
                    using (MemoryStream memory = new MemoryStream()) {
                        stream.CopyTo(memory);
                        return memory.ToArray();
                    }
                }
            }
        }
    }
}
