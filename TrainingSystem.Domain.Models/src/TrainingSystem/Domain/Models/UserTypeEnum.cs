namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum UserTypeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Student")]
        Student = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="AdminTrainingUser")]
        AdminTrainingUser = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Employee")]
        Employee = 2,
    }
}
