namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum EnrollmentStateEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="completed")]
        Completed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="exited")]
        Exited = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="pastdue")]
        Pastdue = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="expired")]
        Expired = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="active")]
        Active = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="started")]
        Started = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="all")]
        All = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="both")]
        Both = 7,
        
        COMPLETED = Completed, PENDING = Active, InProcessOrNotStarted = Active, InProgress = Started, Any = All,
    }
}
