namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum MessageTypeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Question")]
        Question = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Answer")]
        Answer = 1,
    }
}
