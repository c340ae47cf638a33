namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum AdditionalPropertiesEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Src")]
        Src = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Pin")]
        Pin = 1,
    }
}
