/*
 * Shows one downloaded course's progress and launches it from files on the device. The full
 * constructor keeps the course item, user and API service, HTML-decodes the item's player
 * configuration and writes it to the device, then puts a back/title view above the XAML content.
 * Each time the page appears, it finds the learner's enrollment, shows the locally stored results,
 * and, when online, uploads unsent results and refreshes the configuration and enrollment data.
 * Launching sets a flag so the next appearance reloads the item from storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingSystem.Domain.Models;
using MilaTor.Models;
using MilaTor.Scripts;
using MilaTor.ViewModels;
using Xamarin.Essentials;
using System.Web;
using MilaTor.Menus.Courses;

namespace MilaTor.Menus
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DownloadManagePage : ExtendedContentPage
	{
        private DownloadManagerViewModel _viewModel;
        private CourseData _courseData;
        private AuthUser _user;
		private IEnumerable<Course> _courses;
		private CourseItem _item;
		private View _notificationCard;
		private OfflineFileService _ofs;
		private EngineApiService _engineApiService;
		/// <summary>
		/// Set true at the end of LaunchCourseButton; on the next OnAppearing, _item is swapped for
		/// the stored download with the same CourseId, and the flag is cleared.
		/// </summary>
		bool launchedCourse = false;

		public DownloadManagePage ( CourseItem item, AuthUser user, IEnumerable<Course> courses, EngineApiService engineApiService)
		{
			// Created before the try, so the view model exists even if the rest of setup throws
			// and is only logged.
			_viewModel = new DownloadManagerViewModel ( user );

			try
			{
				_engineApiService = engineApiService;
                if (user != null)
                {
                    _user = user;
                }

                if (courses != null)
                {
                    _courses = courses;
                }

                if (item != null)
				{
					_item = item;

					// decode the playerconfig
					var decoded = HttpUtility.HtmlDecode (item.PlayerConfiguration);
					item.PlayerConfiguration = decoded;
					OfflineFileService.UpdatePlayerConfigurationFileOnDevice ( item );
				}

                // Initializes the presentation layout defined by the XAML
                InitializeComponent ();

                NavigationPage.SetHasNavigationBar ( this, false );

                // The children are copied before clearing so the title view goes first and the
                // XAML children follow in their original order.
                var childArray = PageLayout.Children.ToArray ();

                PageLayout.Children.Clear ();
                PageLayout.Children.Add ( SimpleBackTitleView ( Title ) );

                for (int i = 0; i < childArray.Length; i++)
                {
                    PageLayout.Children.Add ( childArray[ i ] );
                }

                SizeChanged += OnSizeChanged;
			}
			catch (Exception ex)
			{
				Console.WriteLine ( $"\tERROR: {ex.Message}" );
			}
		}


		public DownloadManagePage ()
		{
			// Initializes the presentation layout defined by the XAML
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar ( this, false );

			var childArray = PageLayout.Children.ToArray ();

			PageLayout.Children.Clear ();
			PageLayout.Children.Add ( SimpleBackTitleView ( Title ) );

			for (int i = 0; i < childArray.Length; i++)
			{
				PageLayout.Children.Add ( childArray[ i ] );
			}
		}

        private void UpdateDisplay(LocalCourseData localCourse)
        {
            TitleLabel.Text = localCourse.Name;

            StartDateLabel.Text = localCourse.StartDate;
            CompletionDateLabel.Text = localCourse.CompletionDate;
            ScoreLabel.Text = localCourse.Score;
            RequiredScoreLabel.Text = localCourse.RequiredScore;
            ExpireLabel.Text = localCourse.Expiration.ToString("MM/dd/yyyy");
            TimeInCourseLabel.Text = localCourse.TimeInCourse.ToString();
        }

        protected async override void OnAppearing()
        {
			try { 

				if(launchedCourse)
				{
					var list = await _engineApiService.GetDownloadsFromStorage(_user.Id);
					foreach (var downloadItem in list)
					{
						if (_item.CourseId == downloadItem.CourseId)
						{
							_item = downloadItem;
							break;
						}
					}
					launchedCourse = false;
				}

				var items = new List<LocalCourseData>();
				LocalCourseData localCourse = new LocalCourseData();

				List<LocalEnrollment> localEnrollments = new List<LocalEnrollment>();

				// An enrollment matches only when both its course id and the site id from the
				// user's claim match, and the first match wins.
				int siteId = _user.GetClaimSiteId();
				localEnrollments = await App.Database.GetEnrollmentsForStudentAsync(_user.Id);
				items = await App.Database.GetCourseDataListByCourseId(_item.CourseId); // Get a list of our courses taken
                string enrollmentId = "";
                for (int j = 0; j < localEnrollments.Count; j++)
                {
                    if (localEnrollments[ j ].CourseId == _item.CourseId && localEnrollments[ j ].SiteId == siteId)
                    {
                        enrollmentId = localEnrollments[ j ].EnrollmentId;
                        break;
                    }
                }

                // Stored course data is compared by EnrollmentId as text. If no enrollment or row
                // matches, _courseData stays unset and localCourse remains the blank object
                // created above.
                for (int i = 0; i < items.Count; i++) // Loop through the list of stored courses, while doing this conditional check...
                {
                    if (items[ i ].EnrollmentId.ToString() == enrollmentId)
                    {
                        _courseData = new CourseData ( items[ i ] );
                        localCourse = items[ i ];
                        break;
                    }
                }

				// update with values right away, then again if data is accurate from the server

				UpdateDisplay ( localCourse );

				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{

					// The item is saved even when the post fails. SentToServer then stays false,
					// so the upload is tried again on the next appearance.
					if (_item.RuntimeXml != null && _item.PlayerConfiguration != null && _item.SentToServer == false)
					{
						//See if the user has any unsynced data
						var result = await _engineApiService.PostResultsToEngine ( _item.EngineRegistrationId, _item.RuntimeXml );
						if (result)
						{
							_item.SentToServer = true;
							_item.SyncDate = DateTime.UtcNow;
						}
						await App.Database.SaveCourseItemAsync ( _item );
					}
					var response = await _engineApiService.GetPlayerConfigurationAsync ( _item.EngineRegistrationId, _item.CourseId );
					// The server configuration replaces the local one only when it is non-empty
					// and differs; the file and the database are then updated together.
					if (!string.IsNullOrEmpty ( response ) && _item.PlayerConfiguration != response)
					{
						_item.PlayerConfiguration = response;
						OfflineFileService.UpdatePlayerConfigurationFileOnDevice ( _item );
						await App.Database.SaveCourseItemAsync ( _item );
					}

					var enrollment = await _viewModel.GetLatestDataForEnrollment ( enrollmentId );

                    if (enrollment != null)
                    {
						// The name is taken from the local course data, because the new CourseData
						// is built from the server enrollment. It is null when no local row
						// matched.
						var tempName = _courseData?.Name;
						_courseData = new CourseData ( enrollment );
						_courseData.Name = tempName;
						localCourse = new LocalCourseData ( _courseData );

						UpdateDisplay ( localCourse );
					}
				}
				else
				{
					// Offline, the configuration file written earlier is the source, and it is
					// copied into the item only when non-empty and different.
					var lessonDataFileContents = OfflineFileService.GetPlayerConfigurationFromFile ( );
					if (!string.IsNullOrEmpty ( lessonDataFileContents ))
					{
						if (_item.PlayerConfiguration != lessonDataFileContents)
						{
							_item.PlayerConfiguration = lessonDataFileContents;
							await App.Database.SaveCourseItemAsync ( _item );
						}
					}

				}

				if (!string.IsNullOrEmpty ( _item.PlayerConfiguration ))
				{
					// The button is enabled only while now is before the expiration date. Nothing
					// here disables it; the launch handler does that.
					if (DateTime.Now.CompareTo ( localCourse.Expiration ) < 0)
					{
						LaunchOfflineCourseButton.IsEnabled = true;
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine ( $"{e.Message}" );
			}
        }
        private void CardDismissClicked(object sender, EventArgs e)
		{
			if (_notificationCard != null)
			{
				PageLayout.Children.Remove ( _notificationCard );
				_notificationCard = null;
			}
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Replaces the page's API service with a new instance, fetches the configuration into the
		/// given item, writes the device file only when the result is non-null, and returns the
		/// same item.
		/// </summary>
		private async Task<CourseItem> GetPlayerConfigurationForItem(CourseItem item)
		{

			_engineApiService = new EngineApiService ( );
			item.PlayerConfiguration = await _engineApiService.GetPlayerConfigurationAsync ( item.EngineRegistrationId, item.CourseId );

			if (item.PlayerConfiguration != null)
			{
				OfflineFileService.UpdatePlayerConfigurationFileOnDevice ( item );
			}


			return item;
		}

		async void LaunchCourseButton(object sender, EventArgs e)
		{
			// Uses the page's item when present; otherwise it looks the item up by the current
			// course data's enrollment id.
			var data = _item != null ?  _item : await App.Database.GetCourseItemsByEnrollmentID ( _courseData.EnrollmentId );

			if (data.PlayerConfiguration == null)
			{
				_engineApiService = new EngineApiService ( );
				var requestForConfig = await _engineApiService.GetPlayerConfigurationAsync ( _item.EngineRegistrationId, _item.CourseId );
				if (requestForConfig != null)
				{
					_item.PlayerConfiguration = requestForConfig;
					await App.Database.SaveCourseItemAsync(_item);
					OfflineFileService.UpdatePlayerConfigurationFileOnDevice ( _item );
				}
			}
			else
			{
				// The device file is rewritten from the item before every launch, so the player
				// reads the latest configuration.
				OfflineFileService.UpdatePlayerConfigurationFileOnDevice(_item);
			}

			// On Android the item is handed to the platform launch service. On iOS a web view
			// opens the player HTML under the documents folder, with a query naming
			// configuration.js as the configuration source.
			if (Device.RuntimePlatform == "Android")
			{

				LaunchOfflineCourseButton.IsEnabled = false;
				DependencyService.Get<ILaunchOfflineContent> ( )
					.LaunchActivityInAndroid ( data );
			}
			if (Device.RuntimePlatform == "iOS")
			{

				LaunchOfflineCourseButton.IsEnabled = false;
				var mydocs = Path.Combine ( Environment.GetFolderPath ( Environment.SpecialFolder.MyDocuments ), @"Player/modern.html" );
				mydocs = mydocs + ("?configuration=&playerConfUrl=configuration.js");
				var webViewInit = "file://" + (mydocs);

				await Navigation.PushAsync(new CourseWebView(webViewInit, _item));
			}
			// Set after either platform branch, so returning to this page reloads the item and its
			// possibly updated results.
			launchedCourse = true;
		}
	}
}
