/*
 * Defines the request and response shapes of a learning-content player's API. The enclosing
 * ActivityResultSchema holds one activity's results and also contains nested enums (statuses,
 * activity kinds, learning standards, interaction types) and nested property classes (courses,
 * registrations, dispatches, imports, launches, xAPI credentials and pipes). No code here does
 * work beyond assigning starting values in constructors; every class is a set of get/set
 * properties filled by its caller. The types link into trees: a registration summary points to an
 * ActivityResultSchema, whose Children repeat the same type down the activity tree, each node
 * carrying objectives, static properties and runtime data. [Required] attributes take effect only
 * when the caller runs DataAnnotations validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System;

namespace TorsaNor.ScormContentPlayer.api.model
{

    /// <summary>
    /// Serves both as a container for the nested enums and schemas and as the result record of one
    /// activity; its own properties come after all nested types at the end of the class, and
    /// Children makes it a tree of the same type.
    /// </summary>
    public class ActivityResultSchema
    {
        /// <summary>
        /// Each enum takes its values from declaration order starting at 0, so a property of an
        /// enum type that no code assigns reads as the first member (RUNNING here); reordering
        /// members changes that default and any stored numeric value.
        /// </summary>
        public enum Status
        {
            RUNNING,
            COMPLETE,
            ERROR
        }
        /// <summary>
        /// UNKNOWN is member 0, so a CourseActivitySchema whose ActivityType is never assigned
        /// reads UNKNOWN.
        /// </summary>
        public enum ActivityType
        {
            UNKNOWN,
            AGGREGATION,
            SCO,
            ASSET,
            OBJECTIVE
        }

        /// <summary>
        /// Same member names and order as RegistrationSuccess and PreviousObjectiveSuccess, but the
        /// three are distinct types, so moving a value between them needs an explicit cast or a
        /// by-name conversion.
        /// </summary>
        public enum SuccessStatus
        {
            Unknown,
            Passed,
            Failed
        }

        /// <summary>
        /// Not_Attempted keeps its underscore, so by-name conversion with Enum.Parse or ToString
        /// uses that exact spelling.
        /// </summary>
        public enum CompletionStatus
        {
            Unknown,
            Completed,
            Incomplete,
            Not_Attempted,
            Browsed
        }

        /// <summary>
        /// Members mirror Status one for one (0 to 2), yet the types are separate, so a Status
        /// value is not accepted where a DeleteStatus is expected without a cast.
        /// </summary>
        public enum DeleteStatus
        {
            RUNNING,
            COMPLETE,
            ERROR
        }

        /// <summary>
        /// COURSE is member 0 and is also the name PostBack's constructor parses, so an unassigned
        /// and a constructed PostBack both read COURSE.
        /// </summary>
        public enum ResultsFormat
        {
            COURSE,
            ACTIVITY,
            FULL
        }

        /// <summary>
        /// FORM is member 0, matching the name PostBack's constructor parses.
        /// </summary>
        public enum AuthType
        {
            FORM,
            HTTPBASIC
        }

        /// <summary>
        /// BASICAUTH is member 0, so an XapiCredentialsAuthTypeSchema whose value is never set
        /// reads BASICAUTH.
        /// </summary>
        public enum XapiCredentialsAuthType
        {
            BASICAUTH,
            OAUTH
        }

        /// <summary>
        /// USER is member 0 and is therefore the value of an unassigned
        /// XapiCredentialsPermissionsLevelSchema.
        /// </summary>
        public enum XapiCredentialsPermissionsLevel
        {
            USER,
            ROOT,
            READONLY,
            WRITEONLY
        }
        /// <summary>
        /// ObjectiveSchema's constructor does not assign this enum; its property still reads
        /// Unknown because Unknown is member 0.
        /// </summary>
        public enum ObjectiveCompletion
        {
            Unknown,
            Completed,
            Incomplete
        }
        /// <summary>
        /// Upper-case members, unlike PreviousObjectiveSuccess; the constructor's Enum.Parse call
        /// passes ignoreCase true, so the name string matches regardless of casing.
        /// </summary>
        public enum ObjectiveSuccess
        {
            UNKNOWN,
            PASSED,
            FAILED
        }
        public enum PreviousObjectiveSuccess
        {
            Unknown,
            Passed,
            Failed
        }
        /// <summary>
        /// Unknown is member 0 and is the name RuntimeSchema's constructor parses for Exit.
        /// </summary>
        public enum Exit
        {
            Unknown,
            TimeOut,
            Suspend,
            Logout,
            Normal
        }
        /// <summary>
        /// Normal is member 0 and is the name RuntimeSchema's constructor parses for Mode.
        /// </summary>
        public enum Mode
        {
            Normal,
            Browse,
            Review
        }

        /// <summary>
        /// Upper-case members while RegistrationSuccess uses mixed case;
        /// RegistrationSummarySchema's constructor parses each with ignoreCase true, so the
        /// differing styles do not matter there.
        /// </summary>
        public enum RegistrationCompletion 
        {
            UNKNOWN,
            COMPLETED,
            INCOMPLETE
        }
        public enum RegistrationSuccess 
        {
            Unknown, 
            Passed,
            Failed
        }

        /// <summary>
        /// Used as a typed property by CourseDetailSchema and CourseSummarySchema, whereas
        /// AdHocManifestInformationSchema carries the learning standard as a plain string, so no
        /// enum conversion happens on that path here.
        /// </summary>
        public enum  CourseLearningStandard
        {
            SCORM_11,
            SCORM_12,
            SCORM_2004_2ND_EDITION,
            SCORM_2004_3RD_EDITION,
            SCORM_2004_4TH_EDITION,
            AICC,
            XAPI,
            CMI5
        }

        /// <summary>
        /// Because this enum is named Type, code inside ActivityResultSchema finds it before
        /// System.Type (members of the enclosing class are looked up before namespaces imported by
        /// using System), so typeof(Type) and the Type property in RuntimeInteractionSchema both
        /// mean this enum.
        /// </summary>
        public enum Type
        {
            Undefined,
            TrueFalse,
            Choice,
            FillIn,
            LongFillIn,
            Likert,
            Matching,
            Performance,
            Sequencing,
            Numeric,
            Other
        }

        /// <summary>
        /// [Required] on a string fails DataAnnotations validation for null, empty or
        /// whitespace-only text by default; the two id properties carry no attribute and are not
        /// checked.
        /// </summary>
        public class AdHocManifestInformationSchema
        {

            [Required]
            public string LearningStandard  {get; set;}

            [Required]
            public string Title  {get; set;}

            public string XapiActivityId  {get; set;}

            public string Cmi5PublisherId  {get; set;}

        }
        /// <summary>
        /// DateTime is a string property, so the value stays text and no date parsing happens in
        /// this class.
        /// </summary>
        public class CommentSchema
        {

            public string Value  {get; set;}

            public string Location  {get; set;}

            public string Language  {get; set;}

            public string DateTime  {get; set;}


        }
        /// <summary>
        /// Scaled is a non-nullable double, so an instance whose value was never set reads 0.
        /// </summary>
        public class CompletionAmountSchema
        {

            public double Scaled  {get; set;}

        }
        /// <summary>
        /// [Required] on a list rejects only null; an empty list passes validation.
        /// </summary>
        public class ConfigListSchema
        {

            [Required]
            public List<ConfigurationItem> ConfigurationItems  {get; set;}

        }
        /// <summary>
        /// A plain Id/Value pair with no validation; duplicate Ids inside a ConfigListSchema are
        /// not detected here.
        /// </summary>
        public class ConfigurationItem
        {

            public string Id  {get; set;}

            public string Value  {get; set;}


        }
        /// <summary>
        /// Recursive: Children holds the same type, so CourseDetailSchema.RootActivity is the top
        /// of a tree; no constructor creates Children, so a walk must treat a null list as a leaf.
        /// </summary>
        public class CourseActivitySchema
        {

            public string ExternalIdentifier  {get; set;}

            public string ItemIdentifier  {get; set;}

            public string ResourceIdentifier  {get; set;}

            public ActivityType ActivityType  {get; set;}

            public string Href  {get; set;}

            /// <summary>
            /// Held as a string here while StaticPropertiesSchema.ScaledPassingScore is a double;
            /// copying between them needs an explicit parse or format.
            /// </summary>
            public string ScaledPassingScore  {get; set;}

            public string Title  {get; set;}

            public List<CourseActivitySchema> Children  {get; set;}

        }
        /// <summary>
        /// Same fields as CourseSummarySchema plus WebPath and RootActivity, the root of the
        /// course's activity tree.
        /// </summary>
        public class CourseDetailSchema
        {

            public string Id  {get; set;}

            public int Version  {get; set;}

            public string Title  {get; set;}

            public CourseLearningStandard CourseLearningStandard  {get; set;}

            public int RegistrationCount  {get; set;}

            public string Updated  {get; set;}

            public string WebPath  {get; set;}

            public CourseActivitySchema RootActivity  {get; set;}

            public Metadata Metadata  {get; set;}

        }
        public class CourseListSchema
        {

            public List<CourseSummarySchema> Courses  {get; set;}

            public string More  {get; set;}

        }
        public class CourseSummarySchema
        {

            public string Id  {get; set;}

            public int Version  {get; set;}

            public string Title  {get; set;}

            public CourseLearningStandard CourseLearningStandard  {get; set;}

            public int RegistrationCount  {get; set;}

            public string Updated  {get; set;}

            public Metadata Metadata  {get; set;}

        }
        /// <summary>
        /// Pairs an Id with its DestinationSchema; [Required] on Data checks only that the
        /// reference is non-null, since Validator.TryValidateObject does not descend into nested
        /// objects, so Data.Name is checked only if the caller validates Data separately.
        /// </summary>
        public class DestinationIdSchema
        {

            [Required]
            public string Id  {get; set;}

            [Required]
            public DestinationSchema Data  {get; set;}

        }
        public class DestinationListSchema
        {

            [Required]
            public List<DestinationIdSchema> Destinations  {get; set;}

            public string More  {get; set;}

        }
        public class DestinationSchema
        {

            [Required]
            public string Name  {get; set;}

        }
        /// <summary>
        /// Same Id-plus-Data pattern as DestinationIdSchema, with the same shallow [Required] check
        /// on Data.
        /// </summary>
        public class DispatchIdSchema
        {

            [Required]
            public string Id  {get; set;}

            [Required]
            public DispatchSchema Data  {get; set;}

        }
        public class DispatchListSchema
        {

            [Required]
            public List<DispatchIdSchema> Dispatches  {get; set;}

            public string More  {get; set;}

        }
        public class DispatchSchema
        {

            [Required]
            public string DestinationId  {get; set;}

            [Required]
            public string CourseId  {get; set;}

            public bool AllowNewRegistrations  {get; set;}

            public bool Instanced  {get; set;}

            public int RegistrationCap  {get; set;}

            public string ExpirationDate  {get; set;}

            public string ExternalConfig  {get; set;}

            public bool Enabled  {get; set;}

            public int RegistrationCount  {get; set;}

            public string RegistrationResetDate  {get; set;}

            /// <summary>
            /// The bool and int assignments repeat their type defaults; ExpirationDate starts as
            /// the literal "none" and ExternalConfig and RegistrationResetDate start as empty
            /// strings rather than null, so all three strings on a fresh instance are non-null.
            /// </summary>
            public DispatchSchema() {
                AllowNewRegistrations = false;
                Instanced = false;
                RegistrationCap = 0;
                ExpirationDate = "none";
                ExternalConfig = "";
                Enabled = false;
                RegistrationCount = 0;
                RegistrationResetDate = "";
            }

        }
        public class IdSchema
        {

            [Required]
            public string Id  {get; set;}

        }
        /// <summary>
        /// Result is required text; ImportResult has no attribute and may stay null.
        /// </summary>
        public class ImportRequestResultSchema
        {

            [Required]
            public string Result  {get; set;}

            public ImportResultSchema ImportResult  {get; set;}

        }
        public class ImportRequestSchema
        {

            [Required]
            public string Url  {get; set;}

            [Required]
            public string CourseName  {get; set;}

            public string WebPathToCourse  {get; set;}

            public AdHocManifestInformationSchema AdHocManifestInformation  {get; set;}

            /// <summary>
            /// Only WebPathToCourse gets a starting value; Url and CourseName stay null until set,
            /// and while null they fail [Required] validation.
            /// </summary>
            public ImportRequestSchema() {
                WebPathToCourse = "";
            }

        }
        /// <summary>
        /// The Status property shares its name with the nested Status enum; C# allows a member
        /// whose name equals its type, so Status Status refers to the enum as its type.
        /// </summary>
        public class ImportResultSchema
        {

            public string JobId  {get; set;}

            public Status Status  {get; set;}

            public string Message  {get; set;}

            public string CourseTitle  {get; set;}

            public string WebPathToCourse  {get; set;}

            public List<string> ParserWarnings  {get; set;}

            public List<string> CourseLanguages  {get; set;}

            public CourseSummarySchema Course  {get; set;}

        }
        /// <summary>
        /// [Required] on a non-nullable int never fails because the value can never be null; a
        /// Result of 0 passes.
        /// </summary>
        public class IntegerResultSchema
        {

            [Required]
            public int Result  {get; set;}

        }
        public class LaunchHistoryListSchema
        {

            public List<LaunchHistorySchema> LaunchHistory  {get; set;}

        }
        /// <summary>
        /// InstanceId is a double here while RegistrationSummarySchema.Instance is an int, so
        /// copying between them needs an explicit cast that drops any fraction; launch, exit and
        /// update times are kept as strings, each in a local and a Utc variant.
        /// </summary>
        public class LaunchHistorySchema
        {

            public string Id  {get; set;}

            public double InstanceId  {get; set;}

            public string LaunchTime  {get; set;}

            public string LaunchTimeUtc  {get; set;}

            public string ExitTime  {get; set;}

            public string ExitTimeUtc  {get; set;}

            public CompletionStatus CompletionStatus  {get; set;}

            public SuccessStatus SuccessStatus  {get; set;}

            public ScoreSchema Score  {get; set;}

            public double TotalSecondsTracked  {get; set;}

            public string HistoryLog  {get; set;}

            public string LastRuntimeUpdate  {get; set;}

            public string LastRuntimeUpdateUtc  {get; set;}

            /// <summary>
            /// Enum.Parse with ignoreCase true resolves "Unknown" to member 0 of each enum, the
            /// same value an unassigned property would hold, so these lines fix the value by name
            /// rather than by member position.
            /// </summary>
            public LaunchHistorySchema() {
                CompletionStatus = (CompletionStatus)System.Enum.Parse(typeof(CompletionStatus), "Unknown", true);
                SuccessStatus = (SuccessStatus)System.Enum.Parse(typeof(SuccessStatus), "Unknown", true);
            }

        }
        public class LaunchLinkSchema
        {

            [Required]
            public string LaunchLink  {get; set;}

        }
        public class LearnerPreferenceSchema
        {

            public double AudioLevel  {get; set;}

            public string Language  {get; set;}

            public double DeliverySpeed  {get; set;}

            /// <summary>
            /// AudioCaptioning is an int, not a bool or enum, so any integer can be stored here.
            /// </summary>
            public int AudioCaptioning  {get; set;}

        }
        public class LearnerSchema
        {

            public string Id  {get; set;}

            public string FirstName  {get; set;}

            public string LastName  {get; set;}

        }
        public class LinkSchema
        {

            [Required]
            public string Link  {get; set;}

        }
        public class LtiInfoSchema
        {

            [Required]
            public string Url  {get; set;}

            [Required]
            public string ConsumerKey  {get; set;}

            [Required]
            public string SharedSecret  {get; set;}

        }
        public class LtiReporterIdSchema
        {

            [Required]
            public string LtiReporterId  {get; set;}

        }
        /// <summary>
        /// Credentials is [Required] only as a non-null reference; its own ConsumerKey and
        /// SharedSecret attributes apply when that object is validated on its own.
        /// </summary>
        public class LtiReporterSchema
        {

            [Required]
            public string SourcedId  {get; set;}

            [Required]
            public string Version  {get; set;}

            [Required]
            public string OutcomeUrl  {get; set;}

            [Required]
            public OauthCredentialsSchema Credentials  {get; set;}

        }
        public class MessageSchema
        {

            [Required]
            public string Message  {get; set;}

        }
        public class Metadata
        {

            public string Title  {get; set;}

            public string TitleLanguage  {get; set;}

            public string Description  {get; set;}

            public string DescriptionLanguage  {get; set;}

        }
        /// <summary>
        /// Exists is a non-nullable bool, so [Required] passes for both true and false.
        /// </summary>
        public class MinimalRegistrationSummarySchema
        {

            [Required]
            public bool Exists  {get; set;}

        }
        public class OauthCredentialsSchema
        {

            [Required]
            public string ConsumerKey  {get; set;}

            [Required]
            public string SharedSecret  {get; set;}

        }
        /// <summary>
        /// ScoreMax through ProgressMeasure are typed object, so they hold whatever value is
        /// assigned, boxed numbers or strings alike; reading one as a number needs a type check or
        /// conversion first.
        /// </summary>
        public class ObjectiveSchema
        {

            public string Id  {get; set;}

            public bool Primary  {get; set;}

            public ScoreSchema Score  {get; set;}

            public object ScoreMax  {get; set;}

            public object ScoreMin  {get; set;}

            public object ScoreRaw  {get; set;}

            public object PreviousScoreScaled  {get; set;}

            public object FirstScoreScaled  {get; set;}

            public object ProgressMeasure  {get; set;}

            public string FirstSuccessTimeStamp  {get; set;}

            public ObjectiveCompletion ObjectiveCompletion  {get; set;}

            public ObjectiveSuccess ObjectiveSuccess  {get; set;}

            public PreviousObjectiveSuccess PreviousObjectiveSuccess  {get; set;}

            /// <summary>
            /// Sets the two success enums by name; ObjectiveCompletion is left alone and still
            /// reads Unknown as member 0.
            /// </summary>
            public ObjectiveSchema() {
                ObjectiveSuccess = (ObjectiveSuccess)System.Enum.Parse(typeof(ObjectiveSuccess), "UNKNOWN", true);
                PreviousObjectiveSuccess = (PreviousObjectiveSuccess)System.Enum.Parse(typeof(PreviousObjectiveSuccess), "Unknown", true);
            }

        }
        public class PIIDeletionRequestResultSchema
        {

            public string JobId  {get; set;}
        }
        /// <summary>
        /// Both lists start null; Agents is a list of object, so any element shape is accepted
        /// here.
        /// </summary>
        public class PIIDeletionRequestSchema
        {

            public List<string> LearnerIds { get; set; }
            public List<object> Agents { get; set; }

        }
        public class PIIDeletionResultSchema
        {

            public string JobId  {get; set;}

            public string Message  {get; set;}

            public DeleteStatus DeleteStatus  {get; set;}

        }
        public class PostBack
        {

            public string Url  {get; set;}

            public AuthType AuthType  {get; set;}

            public string UserName  {get; set;}

            public string Password  {get; set;}

            public ResultsFormat ResultsFormat  {get; set;}

            /// <summary>
            /// FORM and COURSE are each member 0, so the parsed values equal what an unassigned
            /// property would read; Url, UserName and Password stay null.
            /// </summary>
            public PostBack() {
                AuthType = (AuthType)System.Enum.Parse(typeof(AuthType), "FORM", true);
                ResultsFormat = (ResultsFormat)System.Enum.Parse(typeof(ResultsFormat), "COURSE", true);
            }

        }
        /// <summary>
        /// RegistrationCount is a non-nullable int, so [Required] passes for any value including 0;
        /// LastResetTime is optional text.
        /// </summary>
        public class RegistrationCountSchema
        {

            [Required]
            public int RegistrationCount  {get; set;}

            public string LastResetTime  {get; set;}

        }
        public class RegistrationListSchema
        {

            [Required]
            public List<RegistrationSummarySchema> Registrations  {get; set;}

            public string More  {get; set;}

        }
        public class RegistrationSchema
        {

            public string CourseId  {get; set;}

            [Required]
            public LearnerSchema Learner  {get; set;}

            [Required]
            public string RegistrationId  {get; set;}

            public bool ForCredit  {get; set;}

            public string XapiRegistrationId  {get; set;}

            public PostBack PostBack  {get; set;}

            public RegistrationSummarySchema InitialRegistrationState  {get; set;}

            /// <summary>
            /// ForCredit starts true, unlike the false default of bool, so a registration built
            /// without setting it reads ForCredit as true; XapiRegistrationId starts as an empty
            /// string rather than null.
            /// </summary>
            public RegistrationSchema() {
                ForCredit = true;
                XapiRegistrationId = "";
            }

        }
        /// <summary>
        /// ActivityDetails is the root of this registration's ActivityResultSchema tree; Course and
        /// Learner reuse the summary and learner shapes used elsewhere.
        /// </summary>
        public class RegistrationSummarySchema
        {

            public string Id  {get; set;}

            public string XapiRegistrationId  {get; set;}

            public int Instance  {get; set;}

            public string Updated  {get; set;}

            public RegistrationCompletion RegistrationCompletion  {get; set;}

            public double RegistrationCompletionAmount  {get; set;}

            public RegistrationSuccess RegistrationSuccess  {get; set;}

            public ScoreSchema Score  {get; set;}

            public double TotalSecondsTracked  {get; set;}

            public string FirstAccessDate  {get; set;}

            public string LastAccessDate  {get; set;}

            public string CompletedDate  {get; set;}

            public string CreatedDate  {get; set;}

            public CourseSummarySchema Course  {get; set;}

            public LearnerSchema Learner  {get; set;}

            public List<ObjectiveSchema> GlobalObjectives  {get; set;}

            public List<SharedDataEntrySchema> SharedData  {get; set;}

            public string SuspendedActivityId  {get; set;}

            public ActivityResultSchema ActivityDetails  {get; set;}

            /// <summary>
            /// UNKNOWN and Unknown are member 0 of their enums; ignoreCase true lets each parse
            /// regardless of the differing casing styles.
            /// </summary>
            public RegistrationSummarySchema() {
                RegistrationCompletion = (RegistrationCompletion)System.Enum.Parse(typeof(RegistrationCompletion), "UNKNOWN", true);
                RegistrationSuccess = (RegistrationSuccess)System.Enum.Parse(typeof(RegistrationSuccess), "Unknown", true);
            }

        }
        public class RuntimeInteractionSchema
        {

            public string Id  {get; set;}

            public Type Type  {get; set;}

            public List<string> Objectives  {get; set;}

            public string Timestamp  {get; set;}

            public string TimestampUtc  {get; set;}

            public List<string> CorrectResponses  {get; set;}

            public string Weighting  {get; set;}

            public string LearnerResponse  {get; set;}

            public string Result  {get; set;}

            public string Latency  {get; set;}

            public string Description  {get; set;}

            /// <summary>
            /// typeof(Type) resolves to the nested enum, not System.Type; Undefined is member 0, so
            /// the parsed value equals the default.
            /// </summary>
            public RuntimeInteractionSchema() {
                Type = (Type)System.Enum.Parse(typeof(Type), "Undefined", true);
            }

        }
        /// <summary>
        /// Score and progress values are strings here, unlike ObjectiveSchema's object-typed fields
        /// and ScoreSchema's double.
        /// </summary>
        public class RuntimeObjectiveSchema
        {

            public string Id  {get; set;}

            public string ScoreScaled  {get; set;}

            public string ScoreMin  {get; set;}

            public string ScoreMax  {get; set;}

            public string ScoreRaw  {get; set;}

            public SuccessStatus SuccessStatus  {get; set;}

            public CompletionStatus CompletionStatus  {get; set;}

            public string ProgressMeasure  {get; set;}

            public string Description  {get; set;}

            public RuntimeObjectiveSchema() {
                SuccessStatus = (SuccessStatus)System.Enum.Parse(typeof(SuccessStatus), "Unknown", true);
                CompletionStatus = (CompletionStatus)System.Enum.Parse(typeof(CompletionStatus), "Unknown", true);
            }

        }
        /// <summary>
        /// CompletionStatus, Credit and Entry are strings while Exit, Mode and SuccessStatus use
        /// enums; the lists of comments, interactions and objectives start null.
        /// </summary>
        public class RuntimeSchema
        {

            public string CompletionStatus  {get; set;}

            public string Credit  {get; set;}

            public string Entry  {get; set;}

            public Exit Exit  {get; set;}

            public LearnerPreferenceSchema LearnerPreference  {get; set;}

            public string Location  {get; set;}

            public Mode Mode  {get; set;}

            public string ProgressMeasure  {get; set;}

            public string ScoreScaled  {get; set;}

            public string ScoreRaw  {get; set;}

            public string ScoreMin  {get; set;}

            public string ScoreMax  {get; set;}

            public string TotalTime  {get; set;}

            public string TimeTracked  {get; set;}

            public SuccessStatus SuccessStatus  {get; set;}

            public string SuspendData  {get; set;}

            public List<CommentSchema> LearnerComments  {get; set;}

            public List<CommentSchema> LmsComments  {get; set;}

            public List<RuntimeInteractionSchema> RuntimeInteractions  {get; set;}

            public List<RuntimeObjectiveSchema> RuntimeObjectives  {get; set;}

            /// <summary>
            /// Unknown, Normal and Unknown are member 0 of Exit, Mode and SuccessStatus, so the
            /// parsed values match the defaults; the string fields stay null and the four lists are
            /// not created.
            /// </summary>
            public RuntimeSchema() {
                Exit = (Exit)System.Enum.Parse(typeof(Exit), "Unknown", true);
                Mode = (Mode)System.Enum.Parse(typeof(Mode), "Normal", true);
                SuccessStatus = (SuccessStatus)System.Enum.Parse(typeof(SuccessStatus), "Unknown", true);
            }

        }
        /// <summary>
        /// A non-nullable double, so an unset score reads 0 and this field alone cannot tell it
        /// apart from an assigned 0.
        /// </summary>
        public class ScoreSchema
        {

            public double Scaled  {get; set;}

        }
        public class SettingSchema
        {

            [Required]
            public string Value  {get; set;}

        }
        public class SettingsIndividualSchema
        {

            public string SettingId  {get; set;}

            public string Value  {get; set;}

            public bool Explicit  {get; set;}

            /// <summary>
            /// Explicit is set to false, the same as the bool default.
            /// </summary>
            public SettingsIndividualSchema() {
                Explicit = false;
            }

        }
        public class SettingsPostSchema
        {

            public List<SettingsIndividualSchema> Settings  {get; set;}

        }
        public class SharedDataEntrySchema
        {

            public string Id  {get; set;}

            public string Value  {get; set;}

        }
        /// <summary>
        /// ScaledPassingScore reads 0 when never assigned; ScaledPassingScoreUsed, false by
        /// default, is a separate flag stored alongside it, and the other limits stay strings.
        /// </summary>
        public class StaticPropertiesSchema
        {

            public string CompletionThreshold  {get; set;}

            public string LaunchData  {get; set;}

            public string MaxTimeAllowed  {get; set;}

            public double ScaledPassingScore  {get; set;}

            public bool ScaledPassingScoreUsed  {get; set;}

            public string TimeLimitAction  {get; set;}

            public StaticPropertiesSchema() {
                ScaledPassingScoreUsed = false;
            }

        }
        public class StringResultSchema
        {

            [Required]
            public string Result  {get; set;}

        }
        public class TitleSchema
        {

            public string Title  {get; set;}

        }
        /// <summary>
        /// Only Total carries [Required], which never fails on an int; no code here ties Total to
        /// Dispatched and NonDispatched, so each value is set on its own.
        /// </summary>
        public class UserCountDetailSchema
        {

            public string TenantName  {get; set;}

            [Required]
            public int Total  {get; set;}

            public int Dispatched  {get; set;}

            public int NonDispatched  {get; set;}

        }
        /// <summary>
        /// ByTenant must be non-null to pass validation; CombinedTenants is optional and may stay
        /// null.
        /// </summary>
        public class UserCountSummarySchema
        {

            public UserCountDetailSchema CombinedTenants  {get; set;}

            [Required]
            public List<UserCountDetailSchema> ByTenant  {get; set;}

        }
        public class XapiCredentialsAuthTypeSchema
        {

            public XapiCredentialsAuthType XapiCredentialsAuthType  {get; set;}

        }
        public class XapiCredentialsListSchema
        {

            [Required]
            public List<XapiCredentialsSchema> XapiCredentials  {get; set;}

            public string More  {get; set;}

        }
        public class XapiCredentialsPermissionsLevelSchema
        {

            public XapiCredentialsPermissionsLevel XapiCredentialsPermissionsLevel  {get; set;}

        }
        /// <summary>
        /// Same fields as XapiCredentialsSchema without Id; Auth and PermissionsLevel wrap their
        /// enums in one-property objects.
        /// </summary>
        public class XapiCredentialsPostSchema
        {

            public string Name  {get; set;}

            public string Info  {get; set;}

            public string Secret  {get; set;}

            public bool IsEnabled  {get; set;}

            public XapiCredentialsAuthTypeSchema Auth  {get; set;}

            public XapiCredentialsPermissionsLevelSchema PermissionsLevel  {get; set;}

        }
        public class XapiCredentialsSchema
        {

            public string Id  {get; set;}

            public string Name  {get; set;}

            public string Info  {get; set;}

            public string Secret  {get; set;}

            public bool IsEnabled  {get; set;}

            public XapiCredentialsAuthTypeSchema Auth  {get; set;}

            public XapiCredentialsPermissionsLevelSchema PermissionsLevel  {get; set;}

        }
        public class XapiEndpointSchema
        {

            public string Url  {get; set;}

            public string UserName  {get; set;}

            public string Password  {get; set;}

        }
        public class XapiPipeListSchema
        {

            [Required]
            public List<XapiPipeSchema> XapiPipes  {get; set;}

        }
        /// <summary>
        /// Same Source/Target pair as XapiPipeSchema without Id and the forwarding state fields.
        /// </summary>
        public class XapiPipePostSchema
        {

            public XapiEndpointSchema Source  {get; set;}

            public XapiEndpointSchema Target  {get; set;}

        }
        public class XapiPipeSchema
        {

            public string Id  {get; set;}

            public string LastForwardedStatementDate  {get; set;}

            public string MoreUrl  {get; set;}

            /// <summary>
            /// Attempts is a double here, while ActivityResultSchema.Attempts is an int.
            /// </summary>
            public double Attempts  {get; set;}

            public string VisibleAfter  {get; set;}

            public XapiEndpointSchema Source  {get; set;}

            public XapiEndpointSchema Target  {get; set;}

        }
        
        /// <summary>
        /// The result fields of the activity this ActivityResultSchema instance represents start
        /// here.
        /// </summary>
        public string Id  {get; set;}
            
        public string Title  {get; set;}
            
        public bool ActivityProgressKnown  {get; set;}
            
        public int Attempts  {get; set;}
            
        public ActivityCompletion ActivityCompletion  {get; set;}
            
        public PreviousAttemptCompletion PreviousAttemptCompletion  {get; set;}
            
        public ActivitySuccess ActivitySuccess  {get; set;}
            
        /// <summary>
        /// No constructor creates Score or CompletionAmount, so both stay null until assigned.
        /// </summary>
        public ScoreSchema Score  {get; set;}
            
        public string TimeTracked  {get; set;}
  

        
        public string ActivityAbsoluteDuration  {get; set;}
  

        
        public string AttemptAbsoluteDuration  {get; set;}
  

        public string FirstCompletionTime  {get; set;}
            
        public string ActivityStartTime  {get; set;}
            
        public string AttemptStartTime  {get; set;}
            
        public bool AttemptedDuringThisAttempt  {get; set;}
            
        public CompletionAmountSchema CompletionAmount  {get; set;}
            
        public bool Suspended  {get; set;}
            
        public bool Active  {get; set;}
            
        public bool Included  {get; set;}
            
        public int Ordinal  {get; set;}
            
        public bool SelectedChildren  {get; set;}
            
        public bool RandomizedChildren  {get; set;}
            
        /// <summary>
        /// Same type as the enclosing class, so results form a tree; Children, Objectives,
        /// StaticProperties and Runtime all start null, so a node that was never filled has no list
        /// to iterate.
        /// </summary>
        public List<ActivityResultSchema> Children  {get; set;}
            
        public List<ObjectiveSchema> Objectives  {get; set;}
            
        public StaticPropertiesSchema StaticProperties  {get; set;}
            
        public RuntimeSchema Runtime  {get; set;}

        /// <summary>
        /// The bool and int assignments repeat their type defaults; the three enum properties are
        /// set with Enum.Parse by name with ignoreCase true, which throws ArgumentException if no
        /// member matches, so construction relies on each name existing in its enum.
        /// </summary>
        public ActivityResultSchema() {
            ActivityProgressKnown = false;
            Attempts = 0;
            ActivityCompletion = (ActivityCompletion)System.Enum.Parse(typeof(ActivityCompletion), "UNKNOWN", true);
            PreviousAttemptCompletion = (PreviousAttemptCompletion)System.Enum.Parse(typeof(PreviousAttemptCompletion), "Unknown", true);
            ActivitySuccess = (ActivitySuccess)System.Enum.Parse(typeof(ActivitySuccess), "UNKNOWN", true);
            AttemptedDuringThisAttempt = false;
            Suspended = false;
            Active = false;
            Included = false;
            Ordinal = 0;
            SelectedChildren = false;
            RandomizedChildren = false;
        }     

    }
}
