/*
 * Builds a swipeable set of PathwayAction pages for one pathway folder, one page per distinct item
 * action, and switches between those pages. The constructor filters the DataManager's items by
 * parent folder and, optionally, by category and action text. It then keeps one item per distinct
 * action, orders those by GroupOrder, and adds a page for each. Every page shares the same full
 * list of matching items. OnSizeAllocated records the width and orientation, and SwitchPage
 * selects an existing page by its ClassId and scrolls its nav button using that width.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using HtmlAgilityPack;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using ModernHttpClient;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PCLStorage;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class PathwayCarousel : CarouselPage
    {
		/// <summary>
		/// When set, this is the page whose nav button is scrolled into view on every resize;
		/// nothing in this class assigns it, so it stays null until other code does.
		/// </summary>
		internal PathwayAction p_ActionType;
		DataManager dm;
		public PathwayFolder pf_CurrentFolder;
		double d_DeviceWidth = 0;
		bool b_Landscape = false;
		internal bool Landscape { get { return b_Landscape; } set { b_Landscape = value; } }
		PathwayGroup pg_Group;
		int PathwayCategoryId = -1;
		internal bool b_CategoriseItems;
		internal string s_ActionType = "";
		/// <summary>
		/// Every matching item before de-duplication; each child page gets this same list.
		/// </summary>
		List<PathwayItem> l_AllItemsInGroup = new List<PathwayItem>();

		/// <summary>
		/// CatId filters by category only when it is above zero, and an empty ActionType means no
		/// action filter.
		/// </summary>
		public PathwayCarousel(DataManager dataManager, PathwayFolder pf, PathwayGroup pg, int CatId = -1, bool CategoriseItems = false, string ActionType = "")
        {
			dm = dataManager;
			s_ActionType = ActionType;
			b_CategoriseItems = CategoriseItems;
			PathwayCategoryId = CatId;
			pg_Group = pg;
			pf_CurrentFolder = pf;
            BackgroundColor = dataManager.Options.PathwayCarouselBG;
            Padding = 0;
			
            Title = dataManager.Options.PageTitles != null && dataManager.Options.PageTitles.Keys.Contains("Pathway")
                ? dataManager.Options.PageTitles["Pathway"]
                : "Pathway";

			if (dataManager.Options.BackgroundImage != null)
			{
				BackgroundImage = dataManager.Options.BackgroundImage;
			}

			NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);
			
			List<PathwayItem> l = new List<PathwayItem>();

			// This writes to the DataManager's shared items: every item gets the description of
			// category CatId, and if no category has that id, items keep their previous
			// CategoryAction.
			if (CategoriseItems) {
				foreach (PathwayItem p in dataManager.l_PathwayItems) {
					var d = dm.l_PathwayCategories.FirstOrDefault(f => f.Id == CatId);
					if (d != null) {
						p.CategoryAction = d.Description;
					}
				}
			}
			
			if (PathwayCategoryId > 0) {
				if (ActionType == "") {
					l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => w.Category_Id == PathwayCategoryId && w.Parent_Id == pf?.Id).ToList();
					l = dataManager.l_PathwayItems.Where(w => w.Category_Id == PathwayCategoryId && w.Parent_Id == pf?.Id).ToList();
				}
				else {
					l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => w.Category_Id == PathwayCategoryId && w.Parent_Id == pf?.Id && w.Action.Contains(ActionType)).ToList();
					l = dataManager.l_PathwayItems.Where(w => w.Category_Id == PathwayCategoryId && w.Parent_Id == pf?.Id && w.Action.Contains(ActionType)).ToList();
				}
			}
			else {
				if (ActionType == "") {
					// Example: items with AlternativeAction A, A, B give l the first A and B,
					// while l_AllItemsInGroup holds all three.
					l = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id).GroupBy(g => g.AlternativeAction).Select(s => s.First()).ToList();
					l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id).ToList();
				}
				else {
					l = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id && w.Action.Contains(ActionType)).GroupBy(g => g.AlternativeAction).Select(s => s.First()).ToList();
					l_AllItemsInGroup = dataManager.l_PathwayItems.Where(w => w.Parent_Id == pf?.Id && w.Action.Contains(ActionType)).ToList();
				}
			}
			// For this one MultiId, the first listed item mentioning "Elearning" gets GroupOrder
			// -1, so the ordering below puts its page first.
			if (dataManager.MultiUser.MultiId == 29517) {
				PathwayItem ELearnTest = l.FirstOrDefault(f => f.AlternativeAction.Contains("Elearning") || f.Action.Contains("Elearning"));
				if (ELearnTest != null) {
					ELearnTest.GroupOrder = -1;
				}
			}
			// Grouping keeps the first item per key, and OrderBy is stable, so items with equal
			// GroupOrder keep their list order.
			if (l.Count > 0) {
				if (CategoriseItems) {
					l = l.GroupBy(g => g.CategoryAction).Select(s => s.First()).OrderBy(o => o.GroupOrder).ToList();
				}
				else {
					l = l.GroupBy(g => g.AlternativeAction).Select(s => s.First()).OrderBy(o => o.GroupOrder).ToList();
				}
			}
			foreach (PathwayItem item in l) {
				// ClassId holds the action so that SwitchPage can find this page; the flag is true
				// only for the first page added.
				PathwayAction pa1 = new PathwayAction(dataManager, this, item.AlternativeAction, pg_Group, l_AllItemsInGroup, Children.Count == 0 ? true : false, PathwayCategoryId, CategoriseItems) { ClassId = item.AlternativeAction };
				Children.Add(pa1);
			}
			// With no matching items, a single "N/A" page keeps the carousel from being empty.
			if (Children.Count == 0) {
				Children.Add(new PathwayAction(dataManager, this, "N/A", pg_Group, l_AllItemsInGroup, false, -1, false));
			}
		}

		/// <summary>
		/// Height above width counts as portrait; a square size counts as landscape. Both branches
		/// scroll with the new width.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			d_DeviceWidth = width;
			if (width < height)
			{
				b_Landscape = false;
				if (p_ActionType != null) {
					p_ActionType.ScrollNavButtonIntoView(width);
				}
			}
			else {
				b_Landscape = true;
				if (p_ActionType != null) {
					p_ActionType.ScrollNavButtonIntoView(d_DeviceWidth);
				}
			}
		}

		#region Authorisation

		/// <summary>
		/// The folders of the carousel's pathway group.
		/// </summary>
		internal List<PathwayFolder> cl_Folders => dm.l_PathwayFolders.Where(w => w.Pathway_Group_Id == pg_Group.Pathway_Group_Id).ToList();

		/// <summary>
		/// The authorisation groups of the group's folders after the current one, in folder order:
		/// the groups an authorised user goes on to.
		/// </summary>
		internal List<Incr_Details> l_PathwayAssign_Groups_Next => cl_Folders.Where(w => w.Id > pf_CurrentFolder.Id).OrderBy(o => o.Id).Select(s => new Incr_Details { id = s.Authorisation_Group_Id, type = "authorisation group" }).ToList();

		/// <summary>
		/// The iOS form of a pathway page's authorise control: opens the authorise page for the
		/// group's assign.
		/// </summary>
		internal void ShowFakeAnnouncement(PathwayAction pa, PathwayGroup pg, int AssignId, List<PathwayFolder> l_Folders, List<PathwayItem> l_Items, PathwayFolder pf, int NextGroupId, int CategoryId)
		{
			// pa_PathwayAssign is null when the group has no assign list or no assign has
			// AssignId.
			Navigation.PushAsync(new AuthoriseUser(pa, AssignId) { pg_PathwayGroup = pg, pa_PathwayAssign = pg.l_PathwayAssigns?.FirstOrDefault(f => f.Id == AssignId) });
		}

		#endregion

		/// <summary>
		/// The work is queued on the main thread. First throws InvalidOperationException if no
		/// child page has this action as its ClassId.
		/// </summary>
		internal void SwitchPage(string Action) {
			Device.BeginInvokeOnMainThread(() =>
			{
				PathwayAction newPage = new PathwayAction(dm, this, Action, pg_Group, l_AllItemsInGroup, false, PathwayCategoryId, false);
				newPage = (PathwayAction)this.Children.First(f => f.ClassId == Action);
				this.CurrentPage = newPage;
				// d_DeviceWidth is 0 until the first size allocation.
				newPage.ScrollNavButtonIntoView(d_DeviceWidth);
			});
		}
	}
}
