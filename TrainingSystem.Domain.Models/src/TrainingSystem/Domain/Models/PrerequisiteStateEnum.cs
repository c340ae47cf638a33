namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum PrerequisiteStateEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="NotApplicable")]
        NotApplicable = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="NotSatisfied")]
        NotSatisfied = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Satisfied")]
        Satisfied = 2,
    }
}
