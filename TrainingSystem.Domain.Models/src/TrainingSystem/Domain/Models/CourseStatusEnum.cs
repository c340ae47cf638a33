namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum CourseStatusEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="New")]
        New = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Updated")]
        Updated = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="None")]
        None = 2,
    }
}
