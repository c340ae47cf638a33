namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum FindTypeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="AND")]
        AND = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="OR")]
        OR = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="StartsWith")]
        StartsWith = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Exact")]
        Exact = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="USERID")]
        USERID = 4,
        
        And = AND, Or = OR, BeginsWith = StartsWith, Starting = StartsWith, EqualTo = Exact,
    }
}
