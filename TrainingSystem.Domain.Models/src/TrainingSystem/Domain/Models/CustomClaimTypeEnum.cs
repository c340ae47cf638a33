namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum CustomClaimTypeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="SystemUserIdClaim")]
        SystemUserIdClaim = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="TrainingWebApiClaim")]
        TrainingWebApiClaim = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="UserTypeClaim")]
        UserTypeClaim = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Sub")]
        Sub = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="FriendlyName")]
        FriendlyName = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="AdminType")]
        AdminType = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Username")]
        Username = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="SubscriberId")]
        SubscriberId = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="StudentId")]
        StudentId = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="SiteId")]
        SiteId = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ForcePasswordChange")]
        ForcePasswordChange = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="LearnerId")]
        LearnerId = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="UserId")]
        UserId = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="BusinessMembershipApp")]
        BusinessMembershipApp = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="CompanyNumber")]
        CompanyNumber = 14,
    }
}
