/*
 * Hosts the statistics pages as swipeable children of a carousel and switches between them on
 * request. The individual stats page is always added first. On Android and iOS the other four
 * pages exist only when a MultiUser is present. On other platforms only the hierarchy page depends
 * on MultiUser. Size changes record the width and ask the child pages that exist to scroll their
 * navigation buttons into view. That same width is used when SwitchPage changes the current page
 * on the UI thread.
 */
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class Stats : CarouselPage
	{
		private Page PreviousPage;

		/// <summary>
		/// Last width passed to OnSizeAllocated. It is 0 until the first layout, and SwitchPage
		/// passes it to the pages.
		/// </summary>
		private double d_DeviceWidth;

		private bool b_Landscape;
		/// <summary>
		/// Set by OnSizeAllocated. Width greater than or equal to height counts as landscape, so
		/// 800×600 and a square 600×600 both give true.
		/// </summary>
		internal bool Landscape
		{
			get
			{
				return b_Landscape;
			}
			set
			{
				b_Landscape = value;
			}
		}

		internal StatsIndividual p_IndStats;
		internal StatsHierarchy p_Hierarchy;
		internal StatsDescendants p_DescStats;
		internal StatsTrainingRecord p_TrainRec;
		internal StatsCertificates p_Certs;

		public Stats(DataManager dataManager)
		{
			this.BackgroundColor = dataManager.Options.PageBackground;
			Padding = 0;
			// Uses the "Stats" entry from PageTitles when the dictionary exists and has that key.
			// Otherwise the title falls back to "Stats".
			this.Title = dataManager.Options.PageTitles != null && dataManager.Options.PageTitles.Keys.Contains("Stats") ? dataManager.Options.PageTitles["Stats"] : "Stats";

			if (dataManager.Options.BackgroundImage != null)
			{
				this.BackgroundImage = dataManager.Options.BackgroundImage;
			}

			// Nav bar setup.
			NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);

			// Always the first child, so it is the page shown when the carousel opens.
			p_IndStats = new StatsIndividual(dataManager, this, 0, "", "", false);
			Children.Add(p_IndStats);
			#region Device.OS ... Android | iOS
			if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
			{
				if (dataManager.MultiUser != null)
				{
					p_Hierarchy = new StatsHierarchy(dataManager, this);
					Children.Add(p_Hierarchy);

					p_TrainRec = new StatsTrainingRecord(dataManager, this);
					Children.Add(p_TrainRec);

					p_DescStats = new StatsDescendants(dataManager, this);
					Children.Add(p_DescStats);

					p_Certs = new StatsCertificates(dataManager, this);
					Children.Add(p_Certs);
				}

				this.CurrentPageChanged += (sender, e) =>
				{
					UpdatePage();
				};
			}
			#endregion

			#region Other Platforms
			else
			{
				if (dataManager.MultiUser != null)
				{
					p_Hierarchy = new StatsHierarchy(dataManager, this);
					Children.Add(p_Hierarchy);
				}

				this.CurrentPageChanged += (sender, e) =>
				{
					UpdatePage();
				};

				// At this point Children holds only one or two pages, so the three pages below are
				// added.
				if (Children.Count != 5)
				{
					p_TrainRec = new StatsTrainingRecord(dataManager, this);
					Children.Add(p_TrainRec);

					p_DescStats = new StatsDescendants(dataManager, this);
					Children.Add(p_DescStats);

					p_Certs = new StatsCertificates(dataManager, this);
					Children.Add(p_Certs);
				}
			}
			#endregion
		}

		private void UpdatePage()
		{
			if (PreviousPage == CurrentPage) return;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			d_DeviceWidth = width;

			// Both branches pass the same width, since d_DeviceWidth was just set to width.
			if (width < height)
			{
				b_Landscape = false;
				if (p_TrainRec != null)
				{
					p_TrainRec.ScrollNavButtonIntoView(width);
				}
			}
			else
			{
				b_Landscape = true;
				if (p_TrainRec != null)
				{
					p_TrainRec.ScrollNavButtonIntoView(d_DeviceWidth);
				}
			}

			// These pages are null when the constructor skipped them, so each call is guarded.
			if (p_DescStats != null)
			{
				p_DescStats.ScrollNavButtonIntoView(d_DeviceWidth);
			}

			if (p_Certs != null)
			{
				p_Certs.ScrollNavButtonIntoView(d_DeviceWidth);
			}
		}

		internal void SwitchPage(StatsPage NewPage)
		{
			// Setting CurrentPage changes the UI, so it is done on the main thread. The width
			// passed is the one from the last size allocation.
			Device.BeginInvokeOnMainThread(() =>
			{
				switch (NewPage)
				{
					case StatsPage.IndividualStats:
						CurrentPage = p_IndStats;
						p_IndStats.ScrollNavButtonIntoView(d_DeviceWidth);
						break;

					case StatsPage.Hierarchy:
						CurrentPage = p_Hierarchy;
						p_Hierarchy.ScrollNavButtonIntoView(d_DeviceWidth);
						break;

					case StatsPage.DescStats:
						CurrentPage = p_DescStats;
						p_DescStats.ScrollNavButtonIntoView(d_DeviceWidth);
						break;

					case StatsPage.TrainingRecord:
						CurrentPage = p_TrainRec;
						p_TrainRec.ScrollNavButtonIntoView(d_DeviceWidth);
						break;

					case StatsPage.Certificates:
						CurrentPage = p_Certs;
						p_Certs.ScrollNavButtonIntoView(d_DeviceWidth);
						break;
				}
			});
		}

		/// <summary>
		/// Loads the logged-in user's training record and certificates, but only on the pages that
		/// were created.
		/// </summary>
		internal void ProductsUsedLoaded()
		{
			if (p_TrainRec != null)
			{
				p_TrainRec.LoadLoggedInUserTrainingRecord();
			}

			if (p_Certs != null)
			{
				p_Certs.LoadLoggedInUserCerts();
			}
		}
	}
}
