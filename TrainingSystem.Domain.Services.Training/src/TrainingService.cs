/*
 * Exposes training operations (guides, files, groups, courses, enrollments, conversations,
 * coordinators and global courses) as async methods that report outcome through ServiceReturn
 * objects rather than exceptions. A typical method checks its arguments with Validation.Ck,
 * resolves the calling user through the UserService in _userService, and passes the work to the
 * repository taken from dependency injection. Any exception inside its try block becomes an Error
 * result through HandleError, or through AddError in the global-course and account methods. The
 * constructors also register this instance as the repository's selector, so the repository can
 * call UseRepository to decide which backing store serves a user. Global-course and account
 * methods first require an AdminType claim on the current user.
 */
namespace TrainingSystem.Domain.Services.Training
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;

	using Common.Configuration;
	using Common.Error;
	using Common.Error.Exceptions;
	using Common.File.Service;
	using Common.File.Service.Interfaces;
	using Common.File.Service.Model;
	using Common.Service;
	using static Common.Service.Constants;
	using Common.Service.Interfaces;
	using TrainingSystem.Domain.Models;
	using TrainingSystem.Domain.Services.Training.Repository.Interfaces;
	using TrainingSystem.Domain.Services.User;

	using Microsoft.Extensions.DependencyInjection;

	public class TrainingService : BaseService, ITrainingRepositorySelector
	{
		/// <summary>
		/// Composite repository resolved from dependency injection; every data call in this class
		/// goes through it, and it calls back into UseRepository once the constructor has
		/// registered this instance as its selector.
		/// </summary>
		private IMultiTrainingRepositoryWithSelector _repository;

		/// <summary>
		/// Source of the current user and of lookups by id, for the service methods and for
		/// UseRepository; the public property exposes the same instance.
		/// </summary>
		private UserService _userService;
		public UserService UserService { get { return _userService; } }

		/// <summary>
		/// Builds a service whose user lookups run with the default UserService context.
		/// </summary>
		public TrainingService()
			: base(new BaseServiceErrorHandler( TrainingServiceConstants.LOG ))
		{
			// The repository is fetched before ValidateArgs so the null check inspects the real
			// resolved value.
			this._repository = ConfigurationConstants.DI.GetService<IMultiTrainingRepositoryWithSelector>();
			this._userService = new UserService();
			this.ValidateArgs();
			// Registration comes last, after the null check, because it is the first call made on
			// the repository and hands it a fully built selector.
			this._repository.SetRepositorySelector( this );
		}

		/// <summary>
		/// Same steps as the parameterless constructor, but the UserService is created for the
		/// given user id, so "current user" calls resolve to that user.
		/// </summary>
		public TrainingService(string currentUserId)
			: base(new BaseServiceErrorHandler(TrainingServiceConstants.LOG))
		{
			this._repository = ConfigurationConstants.DI.GetService<IMultiTrainingRepositoryWithSelector>();
			this._userService = new UserService( currentUserId );
			this.ValidateArgs();
			this._repository.SetRepositorySelector( this );
		}

		/// <summary>
		/// Fails construction when dependency injection yields no repository.
		/// </summary>
		private void ValidateArgs()
		{
			Validation.Ck
			(
				v =>
				{
					v.NullFatal( "The training persistence was not configured in dependency injection and is required.", this._repository );
				}
			);
		}

		/// <summary>
		/// Performs system health check indicating whether the module is system dependencies are functional.
		/// </summary>
		/// <returns>HealthCheckEnum</returns>
		public async Task<ConfigurationConstants.HealthCheckEnum> HealthCheckAsync()
		{
			// The repository is only probed when the user service reports Ok; either one failing
			// yields Fail, and both must be Ok to return Ok.
			if ( ConfigurationConstants.HealthCheckEnum.Ok == await this._userService.HealthCheckAsync().ConfigureAwait( false ) )
			{
				if ( ConfigurationConstants.HealthCheckEnum.Ok == await this._repository.HealthCheckAsync().ConfigureAwait( false ) )
				{
					return ConfigurationConstants.HealthCheckEnum.Ok;
				}
			}

			return ConfigurationConstants.HealthCheckEnum.Fail;
		}

		public async Task<ServiceReturn<GuideInfoCollectionReource>> GetGuideInfoAsync()
		{
			try
			{
				// Any exception here, including from the repository, is turned into an Error
				// result with a null payload by the catch below.
				GuideInfoCollectionReource guideInfo = await _repository.GetGuideInfoAsync();
				return new ServiceReturn<GuideInfoCollectionReource>(
						Constants.RetValEnum.Ok,
						guideInfo
				   );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<GuideInfoCollectionReource>(
						Constants.RetValEnum.Error,
						null
					);

				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Opens the file at the context's location and pairs its stream with a MIME type, either
		/// the one supplied or one read from the file's metadata.
		/// </summary>
		public async Task<ServiceReturn<FileResponse>> GetFileAsync( [ValidatedNotNull] FileRetrievalContext fileRetrievalContext )
		{
			// Starts as Error with no payload and only flips to Ok once the response is fully
			// built, so any exception leaves an Error result.
			ServiceReturn<FileResponse> ret = new ServiceReturn<FileResponse>( Constants.RetValEnum.Error, null );

			try
			{
				Validation.Ck
				(
					v =>
					{
						v.Null( "The file retrieval context cannot be null.", fileRetrievalContext );
					}
				);

				// An absent, relative or malformed location string throws here and ends up as an
				// Error result.
				Uri locationUri = new Uri( fileRetrievalContext.LocationUri );

				// Not disposed here: disposing the handler would close the stream handed back in the
				// response before the caller reads it.
				IFileHandler fileHandler = FileProviderFactory.Create( locationUri, ConfigurationConstants.DI );
				string filter = locationUri.AbsolutePath.TrimStart( '/' );

				// Arguments are evaluated left to right, so the stream is opened before any
				// metadata request is made.
				ret.Return = new FileResponse
				(
					await fileHandler.OpenFileAsync().ConfigureAwait( false ),
					await this.SetFileResponseMimeTypeAsync( fileHandler, fileRetrievalContext, filter ).ConfigureAwait( false )
				);
				ret.Status = Constants.RetValEnum.Ok;
			}
			catch (Exception e)
			{
				this.HandleError( e, ret );
			}

			return ret;
		}

		/// <summary>
		/// A non-empty MIME type on the context is returned unchanged and the handler is not
		/// queried; otherwise the first metadata entry found for the filter supplies it.
		/// </summary>
		private async Task<string> SetFileResponseMimeTypeAsync( IFileHandler fileHandler, FileRetrievalContext fileRetrievalContext, string filter )
		{
			string ret = fileRetrievalContext.MimeType;

			// Metadata is fetched only when the caller gave no MIME type, avoiding a second round
			// trip to the file provider.
			if ( String.IsNullOrEmpty( fileRetrievalContext.MimeType ) )
			{
				IEnumerable<EntryMetadata> entryMetadatas = await fileHandler.GetMetadataAsync( filter ).ConfigureAwait( false );

				Validation.Ck
				(
					v =>
					{
						v.NullThrow( "The metadata for the file: " + fileRetrievalContext.LocationUri + " could not be retrieved.", entryMetadatas );
						v.TrueThrow( "The metadata for the file: " + fileRetrievalContext.LocationUri + " could not be retrieved.", entryMetadatas.Any() );
						v.NullOrEmpty( "The mime type for the file: " + fileRetrievalContext.LocationUri + " could not be retrieved.", entryMetadatas.First().MimeType );
					}
				);

				// When several metadata entries match the filter, only the first one's MIME type
				// is used.
				ret = entryMetadatas.First().MimeType;
			}

			return ret;
		}

		/// <summary>
		/// Resolves the calling user and then shares the group lookup with GetUsersGroupAsync.
		/// </summary>
		public async Task<ServiceReturn<Group>> GetCurrentUsersGroupAsync()
		{
			// These user lookups run before any try block, so a failed lookup surfaces as an
			// OperationException to the caller rather than an Error result.
			AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );
			return await this.GetWithAuthUserGroupAsync( user ).ConfigureAwait( false );
		}

		public async Task<ServiceReturn<Group>> GetUsersGroupAsync( string userid )
		{
			AuthUser user = await this.GetUserAsync( userid ).ConfigureAwait( false );
			return await this.GetWithAuthUserGroupAsync( user ).ConfigureAwait( false );
		}

		/// <summary>
		/// Shared group lookup for the two public variants; a null user becomes an Error result
		/// through the catch.
		/// </summary>
		private async Task<ServiceReturn<Group>> GetWithAuthUserGroupAsync( AuthUser user )
		{
			ServiceReturn<Group> ret = new ServiceReturn<Group>( Constants.RetValEnum.Error, null );

			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullThrow( "The user must not be null.", user );
					}
				);

				ret.Return = await this._repository.GetUserGroupAsync( user ).ConfigureAwait( false );

				ret.Status = Constants.RetValEnum.Ok;
			}
			catch (Exception e)
			{
				this.HandleError( e, ret );
			}

			return ret;
		}

		/// <summary>
		/// Looks up a group by id; an empty or null id is rejected before the repository is called.
		/// </summary>
		public async Task<ServiceReturn<Group>> GetGroupAsync( string groupId )
		{
			ServiceReturn<Group> ret = new ServiceReturn<Group>( Constants.RetValEnum.Error, null );

			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "Group Id cannot be null or empty.", groupId );
					}
				);

				ret.Return = await this._repository.GetGroupAsync( groupId ).ConfigureAwait( false );

				ret.Status = Constants.RetValEnum.Ok;
			}
			catch (Exception e)
			{
				this.HandleError( e, ret );
			}

			return ret;
		}

		/// <summary>
		/// Returns the resources attached to a group, with the same id check as GetGroupAsync.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<GroupResource>>> GetGroupResources( string groupId )
		{
			ServiceReturn<IEnumerable<GroupResource>> ret = new ServiceReturn<IEnumerable<GroupResource>>( Constants.RetValEnum.Error, null );

			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "Group Id cannot be null or empty.", groupId );
					}
				);

				ret.Return = await this._repository.GetGroupResourcesAsync( groupId ).ConfigureAwait( false );

				ret.Status = Constants.RetValEnum.Ok;
			}
			catch (Exception e)
			{
				this.HandleError( e, ret );
			}

			return ret;
		}

		/// <summary>
		/// Retrieves the collection of course values for the passed course.
		/// </summary>
		/// <param name="courseid"></param>
		/// <returns></returns>
		public async Task<ServiceReturn<IEnumerable<CourseValue>>> GetCourseValuesAsync( string courseid )
		{
			// Both exceptions raised directly in this block and repository failures produce an
			// Error result with a null payload.
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "Course ID cannot be null or empty.", courseid );
					}
				);

				// The current user is needed only to supply the site id that scopes the course
				// values.
				AuthUser user = await this.GetCurrentUserAsync();
				int siteId = 0;
				// A user without a usable site claim is not an error here; site id 0 is passed
				// instead.
				try
				{
					siteId = user.GetClaimSiteId();
				}
				catch
				{
					siteId = 0;
				}

				IEnumerable<CourseValue> values = await this._repository.GetCourseValuesAsync( courseid, siteId ).ConfigureAwait( false );
				// Drops entries whose key or value is null, empty or whitespace and materialises
				// the rest; for pairs ("a","1") and ("b"," ") only ("a","1") survives. A null
				// result from the repository stays null.
				values = values != null ? values.Where( item => !string.IsNullOrWhiteSpace( item.Key ) && !string.IsNullOrWhiteSpace( item.Value ) ).ToArray() : null;

				return new ServiceReturn<IEnumerable<CourseValue>>( Constants.RetValEnum.Ok, values );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<IEnumerable<CourseValue>>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}


		/// <summary>
		/// Lists the courses the repository reports as available to the calling user.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<Course>>> GetAvailableCoursesAsync()
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );
				IEnumerable<Course> list = await this._repository.GetAvailableCoursesAsync( user ).ConfigureAwait( false );

				return new ServiceReturn<IEnumerable<Course>>( Constants.RetValEnum.Ok, null ){ Return = list };
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<IEnumerable<Course>>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Finds courses matching the id or name on the example course, scoped to the caller's
		/// site, using the match style and paging supplied.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<Course>>> CourseSearchAsync( Course courseToFind, FindTypeEnum searchTypeEnum = FindTypeEnum.Starting, PagingContext pagingContext = null )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullThrow( "The course id cannot be null or empty.", courseToFind );
						// At least one of id or name must be non-empty, since the search keys on
						// those fields.
						v.True( "In order to do a search, the course id or name must be set.", !String.IsNullOrEmpty( courseToFind.Id ) || !String.IsNullOrEmpty( courseToFind.Name ) );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				// Same site fallback as GetCourseValuesAsync: a failing claim lookup gives 0.
				int siteId = 0;
				try
				{
					siteId = user.GetClaimSiteId();
				}
				catch
				{
					siteId = 0;
				}
				// Writes the site id onto the caller's course object, so the caller sees the
				// change after the call.
				courseToFind.SiteId = siteId;

				IEnumerable<Course> list = await this._repository.FindCoursesAsync( courseToFind, user, searchTypeEnum, pagingContext ).ConfigureAwait( false );

				return new ServiceReturn<IEnumerable<Course>>( Constants.RetValEnum.Ok, list);
			}

			catch (Exception e)
			{
				// On failure the payload is an empty list rather than null.
				var ret = new ServiceReturn<IEnumerable<Course>>( Constants.RetValEnum.Error, new List<Course>());
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Marks the enrollment with this id as started for the calling user and returns the
		/// updated enrollment.
		/// </summary>
		public async Task<ServiceReturn<Enrollment>> StartACourseAsync( string enrollmentId )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "Course ID cannot be null or empty.", enrollmentId );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				Enrollment enrollment = await this._repository.StartTrainingAsync( enrollmentId, user ).ConfigureAwait( false );

				return new ServiceReturn<Enrollment>( Constants.RetValEnum.Ok, enrollment );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<Enrollment>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Records an offline completion for the calling user and returns the resulting enrollment.
		/// </summary>
		public async Task<ServiceReturn<Enrollment>> CompleteCourseOfflineAsync( [ValidatedNotNull] CompleteCourseOfflineRequest toUpdate )
		{
			// Preset to Error so the Ok status is only set after the repository call returns.
			ServiceReturn<Enrollment> ret = new ServiceReturn<Enrollment>( Constants.RetValEnum.Error, null );
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullThrow( "The enrollment to update must not be null.", toUpdate );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync();
				ret.Return = await this._repository.CompleteCourseOfflineAsync( toUpdate, user );

				ret.Status = Constants.RetValEnum.Ok;
			}
			catch (Exception e)
			{
				this.HandleError( e, ret );
			}

			return ret;
		}

		/// <summary>
		/// Retrieves the passed enrollment using the repository.
		/// </summary>
		/// <param name="enrollmentid"></param>
		/// <returns></returns>
		public async Task<ServiceReturn<Enrollment>> GetEnrollmentAsync( string enrollmentid )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "Training ID cannot be null or empty.", enrollmentid );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync();

				Enrollment userCourse = await this._repository.GetEnrollmentAsync( enrollmentid, user ).ConfigureAwait( false );

				return new ServiceReturn<Enrollment>( Constants.RetValEnum.Ok, null ){ Return = userCourse };
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<Enrollment>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Searches enrollments that match the example enrollment for the calling user, narrowed by
		/// state and match style, optionally paged.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<Enrollment>>> EnrollmentSearchAsync( Enrollment enrolllentUseToFind, EnrollmentStateEnum stateFilter = EnrollmentStateEnum.Any, FindTypeEnum searchTypeEnum = FindTypeEnum.Starting, PagingContext pagingContext = null )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullThrow( "The enrollment cannot be null or empty.", enrolllentUseToFind );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync();

				IEnumerable<Enrollment> list = await this._repository.FindEnrollmentsAsync ( enrolllentUseToFind, user, stateFilter, searchTypeEnum, pagingContext ).ConfigureAwait( false );

				return new ServiceReturn<IEnumerable<Enrollment>>( Constants.RetValEnum.Ok, null ){ Return = list };
			}
			catch (Exception e)
			{
				// As in CourseSearchAsync, the failure payload is an empty list rather than null.
				var ret = new ServiceReturn<IEnumerable<Enrollment>>( Constants.RetValEnum.Error, new List<Enrollment>() );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Retrieves the current users enrollments.
		/// </summary>
		/// <returns></returns>
		public async Task<ServiceReturn<IEnumerable<Enrollment>>> GetCurrentUsersEnrollmentsAsync(EnrollmentStateEnum enrollmentFilter = EnrollmentStateEnum.InProgress)
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				// Uses the shared search with an example enrollment carrying only the caller's id
				// as StudentId, prefix matching and no paging.
				IEnumerable<Enrollment> list = await this._repository.FindEnrollmentsAsync
				(
					new Enrollment {StudentId = user.Id},
					user,
					enrollmentFilter,
					FindTypeEnum.Starting,
					null
				).ConfigureAwait( false );

				return new ServiceReturn<IEnumerable<Enrollment>>( Constants.RetValEnum.Ok, list );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<IEnumerable<Enrollment>>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Adds a question and answer under the given subject for the calling user and returns the
		/// updated conversation.
		/// </summary>
		public async Task<ServiceReturn<Conversation>> AddMessageToConversationAsync( string subject, ConversationQuestionAnswer qa )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						// A null qa throws when its Question is read here, inside the try, so it
						// is reported as an Error result.
						v.NullOrEmpty( "The question cannot be null or empty.", qa.Question );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				Conversation result = await this._repository.AddMessageOnConversationAsync( subject, qa, user );

				return new ServiceReturn<Conversation>( Constants.RetValEnum.Ok, result );
			}

			catch (Exception e)
			{
				var ret = new ServiceReturn<Conversation>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Deletes a conversation on behalf of the calling user; success carries no payload.
		/// </summary>
		public async Task<ServiceReturnNoRet> DeleteConversationAsync( string conversationId )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "The conversation Id cannot be null or empty.", conversationId );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				await this._repository.DeleteConversationAsync( conversationId, user ).ConfigureAwait( false );

				return new ServiceReturnNoRet( Constants.RetValEnum.Ok );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<Conversation>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Fetches one conversation by id as seen by the calling user.
		/// </summary>
		public async Task<ServiceReturn<Conversation>> GetConversationAsync( string conversationId )
		{
			try
			{
				Validation.Ck
				(
					v =>
					{
						v.NullOrEmpty( "The conversation Id cannot be null or empty.", conversationId );
					}
				);

				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				Conversation conversation = await this._repository.GetConversationAsync( conversationId, user ).ConfigureAwait( false );

				return new ServiceReturn<Conversation>( Constants.RetValEnum.Ok, conversation );
			}

			catch (Exception e)
			{
				var ret = new ServiceReturn<Conversation>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Lists all conversations belonging to the calling user.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<Conversation>>> GetUserConversations()
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				IEnumerable<Conversation> conversations = await this._repository.GetUserConversationsAsync( user ).ConfigureAwait( false );

				return new ServiceReturn<IEnumerable<Conversation>>( Constants.RetValEnum.Ok, conversations );
			}

			catch (Exception e)
			{
				var ret = new ServiceReturn<IEnumerable<Conversation>>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		private async Task<string> GetToAddressesAsync( ICollection<string> coordinatorUserIds )
		{
			string toEmailAddresses = string.Empty;

			foreach ( string coordId in coordinatorUserIds )
			{
				AuthUser coorUser = await this._userService.GetUserAsync( coordId ).ConfigureAwait( false );
                Validation.Ck
                (
                    v =>
                    {
                        // A coordinator without an email attribute fails validation before
                        // anything is appended for that coordinator.
                        v.True( "Coordinator with Id: " + coordId + ", must have an email address.", coorUser.HasAttribute( UserAttributeEnum.Email) );
                    }
                );
				toEmailAddresses = toEmailAddresses + "mailto://" + coorUser.AttributeValue( UserAttributeEnum.Email )+ ";";
			}

			return toEmailAddresses;
		}

		/// <summary>
		/// Stores the given push endpoint against the calling user; the endpoint value is passed
		/// through without checks.
		/// </summary>
		public async Task<ServiceReturnNoRet> SetPushNotificationEndpoint( string endpointARN )
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				await this._repository.SetPushNotificationEndpoint ( endpointARN, user );

				return new ServiceReturnNoRet( Constants.RetValEnum.Ok );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturnNoRet( Constants.RetValEnum.Error );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Returns the collection of current users coordinators.
		/// </summary>
		/// <returns></returns>
		public async Task<ServiceReturn<IEnumerable<TrainingCoordinator>>> GetTrainingCoordinatorsAsync()
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync().ConfigureAwait( false );

				IEnumerable<TrainingCoordinator> coordinators = await this._repository.GetTrainingCoordinatorsAsync( user ).ConfigureAwait( false );

				return new ServiceReturn<IEnumerable<TrainingCoordinator>>( Constants.RetValEnum.Ok, coordinators );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<IEnumerable<TrainingCoordinator>>( Constants.RetValEnum.Error, null );
				this.HandleError( e, ret );
				return ret;
			}
		}

		/// <summary>
		/// Lists job functions; no user context is needed, so no user lookup is made.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<JobFunction>>> GetJobFunctionsAsync()
		{
			ServiceReturn<IEnumerable<JobFunction>> ret = new ServiceReturn<IEnumerable<JobFunction>>( Constants.RetValEnum.Error, null );

			try
			{
				ret.Return = await this._repository.GetJobFunctionsAsync().ConfigureAwait( false );

				ret.Status = Constants.RetValEnum.Ok;
			}
			catch (Exception e)
			{
				this.HandleError( e, ret );
			}

			return ret;
		}

		/// <summary>
		/// Turns the UserService result into an AuthUser or an OperationException, letting callers
		/// rely on their own catch blocks for both failure modes.
		/// </summary>
		private async Task<AuthUser> GetCurrentUserAsync()
		{
			ServiceReturn<AuthUser> user = await this._userService.GetCurrentUserAsync();
			if ( !user.StatusEquals( RetValEnum.Ok ) )
			{
				// A non-Ok status carries the user service's own errors into the exception.
				throw new OperationException( "Error getting the current user.", user.GetErrors() );
			}
			else if ( user.StatusEquals( RetValEnum.Ok ) && user.Return == null )
			{
				// An Ok status with a null user is also treated as failure, so callers never
				// receive a null user from here.
				throw new OperationException( "Error getting the current user. Getting current user indicated success, but returned a null user." );
			}

			return user.Return;
		}

		/// <summary>
		/// Same status and null checks as GetCurrentUserAsync, for an explicit user id; the id
		/// appears in both messages.
		/// </summary>
		private async Task<AuthUser> GetUserAsync( string userId )
		{
			ServiceReturn<AuthUser> user = await this._userService.GetUserAsync(userId).ConfigureAwait(false);
			if ( !user.StatusEquals( RetValEnum.Ok ) )
			{
				throw new OperationException( "Error getting user with Id: " + userId + ".", user.GetErrors() );
			}
			else if ( user.StatusEquals( RetValEnum.Ok ) && user.Return == null )
			{
				throw new OperationException( "Error getting the user with Id: " + userId + ". Getting user indicated success, but returned a null user." );
			}

			return user.Return;
		}

		/// <summary>
		/// Given the repository and optional user determines whether the repository should be used given
		/// whether legacy or new datasource is to be used.
		/// </summary>
		/// <param name="trainingRepositoryToCheck">The repository to determine if it should be used.</param>
		/// <param name="userToCheck">The optional user to check. If not specified, current user is used.</param>
		/// <returns></returns>
		public bool UseRepository( [ValidatedNotNull] ITrainingRepository trainingRepositoryToCheck, AuthUser userToCheck = null )
		{
			// Repositories with no datasource preference, or Mobile and LiveData repositories, are
			// accepted for any user without a user lookup.
			bool ret = trainingRepositoryToCheck.RepositoryDatasource == TrainingServiceConstants.RepositoryDatasourceEnum.NotApplicable;
			// The mobile and live-data repositories pass the call to the server, which picks the tables for the user itself.
			ret = ret || trainingRepositoryToCheck.RepositoryDatasource == TrainingServiceConstants.RepositoryDatasourceEnum.Mobile || trainingRepositoryToCheck.RepositoryDatasource == TrainingServiceConstants.RepositoryDatasourceEnum.LiveData;

			if ( !ret )
			{
				// An explicitly passed user takes precedence; only when it is null is the current
				// user fetched synchronously.
				AuthUser authUser = userToCheck;

				if ( userToCheck == null )
				{
					ServiceReturn<AuthUser> user = this._userService.GetCurrentUser();
					if ( user.Successful && trainingRepositoryToCheck != null )
					{
						authUser = user.Return;
					}
				}

				// Order matters: admin trainers are sent to NewDB before the table checks, so an
				// admin trainer in legacy tables still gets NewDB.
				if ( authUser.IsAdminTrainer )
				{
					ret = trainingRepositoryToCheck.RepositoryDatasource == TrainingServiceConstants.RepositoryDatasourceEnum.NewDB;
				}
				else if ( AuthUserHelper.UserInLegacyTables( authUser ) )
				{
					// A legacy-table user accepts only the LegacyDB repository, and a new-table
					// user only NewDB; for example a legacy user paired with a NewDB repository
					// yields false.
					ret = trainingRepositoryToCheck.RepositoryDatasource == TrainingServiceConstants.RepositoryDatasourceEnum.LegacyDB;
				}
				else if ( AuthUserHelper.UserInNewTables( authUser ) )
				{
					ret = trainingRepositoryToCheck.RepositoryDatasource == TrainingServiceConstants.RepositoryDatasourceEnum.NewDB;
				}
				else
				{
					// A user matching none of the checks accepts any repository.
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// Creates a global course and returns its new id; only users whose AdminType claim parses
		/// to Global may do so.
		/// </summary>
		public async Task<ServiceReturn<string>> CreateGlobalCourseAsync( GlobalCourse course )
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( user ) != AdminTypeEnum.Global )
				{
					throw new OperationException( "User not authorized for this action." );
				}

				string courseId = await this._repository.CreateGlobalCourse(course);

				// A null or whitespace id from the repository is reported as Error, but without
				// any error attached.
				if ( !string.IsNullOrWhiteSpace( courseId ) )
				{
					return new ServiceReturn<string>( Constants.RetValEnum.Ok, courseId);
				}

				return new ServiceReturn<string>( Constants.RetValEnum.Error, null );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<string>( Constants.RetValEnum.Error, null );
				// Unlike the methods above, failures are recorded with AddError directly instead
				// of HandleError.
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Both Global and Staff admins may read a global course; other admin types are refused.
		/// </summary>
		public async Task<ServiceReturn<GlobalCourse>> GetGlobalCourseAsync( string courseId )
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( user ) != AdminTypeEnum.Global &&  this.GetAdminTypeEnum( user ) != AdminTypeEnum.Staff)
				{
					throw new OperationException( "User not authorized for this action." );
				}

				GlobalCourse course = await this._repository.GetGlobalCourse( courseId );

				if ( course != null )
				{
					return new ServiceReturn<GlobalCourse>( Constants.RetValEnum.Ok, course );
				}

				// A course that is not found yields an Error result with no attached error.
				return new ServiceReturn<GlobalCourse>( Constants.RetValEnum.Error, null );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<GlobalCourse>( Constants.RetValEnum.Error, null );
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Lists global courses for Global or Staff admins; a null list from the repository is
		/// reported as Error.
		/// </summary>
		public async Task<ServiceReturn<IEnumerable<GlobalCourse>>> GetGlobalCoursesAsync()
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( user ) != AdminTypeEnum.Global &&  this.GetAdminTypeEnum( user ) != AdminTypeEnum.Staff)
				{
					throw new OperationException( "User not authorized for this action." );
				}

				IEnumerable<GlobalCourse> courses = await this._repository.GetGlobalCourses();

				if ( courses != null )
				{
					return new ServiceReturn<IEnumerable<GlobalCourse>>( Constants.RetValEnum.Ok, courses );
				}

				return new ServiceReturn<IEnumerable<GlobalCourse>>( Constants.RetValEnum.Error, null );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturn<IEnumerable<GlobalCourse>>( Constants.RetValEnum.Error, null );
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Only Global admins may update a course; a false result from the repository becomes
		/// Error.
		/// </summary>
		public async Task<ServiceReturnNoRet> UpdateGlobalCourseAsync( GlobalCourse course )
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( user ) != AdminTypeEnum.Global )
				{
					throw new OperationException( "User not authorized for this action." );
				}

				var updated = await this._repository.UpdateGlobalCourse( course );

				return updated ? new ServiceReturnNoRet( Constants.RetValEnum.Ok ) : new ServiceReturnNoRet( Constants.RetValEnum.Error );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturnNoRet( Constants.RetValEnum.Error );
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Only Global admins may delete a course; a false result from the repository becomes
		/// Error.
		/// </summary>
		public async Task<ServiceReturnNoRet> DeleteGlobalCourseAsync( string courseId )
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( user ) != AdminTypeEnum.Global )
				{
					throw new OperationException( "User not authorized for this action.");
				}

				var deleted = await this._repository.DeleteGlobalCourse( courseId );

				return deleted ? new ServiceReturnNoRet( Constants.RetValEnum.Ok ) : new ServiceReturnNoRet( Constants.RetValEnum.Error );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturnNoRet( Constants.RetValEnum.Error );
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Loads the course named in the request first, so an unknown id fails with "Course not
		/// found." before publish is attempted.
		/// </summary>
		public async Task<ServiceReturnNoRet> PublishGlobalCourseAsync( PublishGlobalCourseRequest request )
		{
			try
			{
				AuthUser user = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( user ) != AdminTypeEnum.Global )
				{
					throw new OperationException( "User not authorized for this action." );
				}

				string courseId = request.CourseId;
				GlobalCourse course = await this._repository.GetGlobalCourse( courseId );
				if (course == null)
				{
					throw new OperationException( "Course not found." );
				}

				// The ToPublish flag from the request is passed through to the repository
				// unchanged.
				var published = await this._repository.PublishGlobalCourse( course, request.ToPublish );

				return published ? new ServiceReturnNoRet( Constants.RetValEnum.Ok ) : new ServiceReturnNoRet( Constants.RetValEnum.Error );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturnNoRet( Constants.RetValEnum.Error );
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Updates the account information for the given owner id; restricted to Global admins.
		/// </summary>
		public async Task<ServiceReturnNoRet> UpdateAccountInformationAsync( AccountInformation accountInformation, string ownerId )
		{
			try
			{
				AuthUser authUser = await this.GetCurrentUserAsync();

				if ( this.GetAdminTypeEnum( authUser ) != AdminTypeEnum.Global )
				{
					throw new OperationException( "User not authorized for this action." );
				}

				var updated = await this._repository.UpdateAccountInformation( accountInformation, ownerId );

				return updated ? new ServiceReturnNoRet( Constants.RetValEnum.Ok ) : new ServiceReturnNoRet( Constants.RetValEnum.Error );
			}
			catch (Exception e)
			{
				var ret = new ServiceReturnNoRet( Constants.RetValEnum.Error );
				ret.AddError( e );
				return ret;
			}
		}

		/// <summary>
		/// Reads the user's admin level from the first claim named "AdminType", matched without
		/// regard to case.
		/// </summary>
		private AdminTypeEnum GetAdminTypeEnum(AuthUser user)
		{
			var claim = user.Claims.FirstOrDefault( candidate => string.Equals( candidate.Name, "AdminType", StringComparison.OrdinalIgnoreCase ) );
			// A user with no such claim is refused, which also fails every caller's authorisation
			// check.
			if (claim == null)
			{
				throw new OperationException( "User not authorized for this action.");
			}

			// Parsing ignores case, so "global" maps to Global; a value naming no enum member
			// makes Enum.Parse throw, which each caller's catch turns into an Error result.
			return (AdminTypeEnum)Enum.Parse( typeof( AdminTypeEnum ), claim.Value, ignoreCase: true );
		}
	}
}
