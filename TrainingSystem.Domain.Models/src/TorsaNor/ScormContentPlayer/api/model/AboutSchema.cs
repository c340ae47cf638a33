using System;
using System.ComponentModel.DataAnnotations; 

namespace TorsaNor.ScormContentPlayer.api.model
{
    /// <summary>
    /// Describes the Player Version and Platform
    /// </summary>
    public class AboutSchema
        
    {

        /// <summary>
        /// The full version of the player application, including mayor, minor and maintenance versions, this value is obtained from the properties(version) value stored at the 
        /// application manifest (package.json for Node.JS applications, POM file for JAVA MAVEN applications, Assembly info for .Net applications, etc.)
        /// </summary>
        [Required]
        public string Version {get; set;}

        /// <summary>
        /// Executin platform for the SCORM Player; node.js, java, php, .NET, go; 
        /// </summary>
        [Required]
        public string Platform {get; set;}
    }
}
