namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum PublishStatusEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="NotPublished")]
        NotPublished = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TitleOnly")]
        TitleOnly = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="IPCOnly")]
        IPCOnly = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Published")]
        Published = 3,
    }
}
