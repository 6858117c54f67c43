/*
 * Hosts the appraisal screens as swipeable carousel pages. The user's own appraisals page is
 * always present, and a staff appraisals list is added only for a user who has descendants or is
 * flagged to see the staff button. Both child pages receive this page. SwitchPage selects one of
 * them, and OnSizeAllocated records the width and orientation so each child can keep its
 * navigation button scrolled into view after a resize or a switch.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Bravatec.Xamarin.Classes;
using System.Linq;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Inputs;



namespace Bravatec.Xamarin.Shell
{
    public class AppraisalsPage : CarouselPage
    {
        private DataManager DataManager;

        public List<AppraisalAssignView> l_Assigns;
        public List<AppraisalAssignView> l_UserAssings = new List<AppraisalAssignView>();
        public List<AppraisalAssignView> l_StaffAssigns = new List<AppraisalAssignView>();

        public enum AppraisalsPages { UserAppraisals, StaffAppraisals }

        /// <summary>
        /// This is set on every size allocation, and a square size counts as landscape.
        /// </summary>
        bool b_Landscape;
        /// <summary>
        /// The width stays 0 until the first size allocation, so a SwitchPage call before layout
        /// scrolls with a width of 0.
        /// </summary>
        double d_DeviceWidth;

        internal UserAppraisals p_UserApprs;
        internal StaffAppraisalsList p_StaffApprs;
        
        internal bool Landscape
        {
            get { return b_Landscape; }
            set { b_Landscape = value; }
        }

        public AppraisalsPage(DataManager dataManager) : base()
        {
            this.DataManager = dataManager;

            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);

            BackgroundColor = dataManager.Options.PageBackground;

            // A configured title is used only when the PageTitles map exists and has an
            // "Appraisals" key; a null map or a missing key falls back to the literal.
            Title = (this.DataManager.Options.PageTitles != null && this.DataManager.Options.PageTitles.Keys.Contains("Appraisals")) ?
                                    this.DataManager.Options.PageTitles["Appraisals"] : "Appraisals";


            BackgroundColor = this.DataManager.Options.PageBackground;

            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = this.DataManager.Options.BackgroundImage;
            }

            this.p_UserApprs = new UserAppraisals(this.DataManager, this);
            Children.Add(this.p_UserApprs);

            if (this.DataManager.MultiUser != null)
            {
                // The staff page is built whenever a user is present, even if it is not added to
                // the carousel, so p_StaffApprs is non-null for resizes and for SwitchPage.
                p_StaffApprs = new StaffAppraisalsList(this.DataManager, this);
                if (this.DataManager.MultiUser.HasDescendants || this.DataManager.MultiUser.ShowStaffAppraisalsButton)
                {
                    Children.Add(p_StaffApprs);
                }
            }

            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.d_DeviceWidth = width;
            // Both branches pass the same width to the user page; only the landscape flag differs.
            if (width < height) //Portrait
            {
                b_Landscape = false;
                if (p_UserApprs != null)
                {
                    p_UserApprs.ScrollNavButtonIntoView(width);
                }
            }
            else //Landscape
            {
                b_Landscape = true;
                if (p_UserApprs != null)
                {
                    p_UserApprs.ScrollNavButtonIntoView(d_DeviceWidth);
                }
            }
            if (p_StaffApprs != null)
            {
                p_StaffApprs.ScrollNavButtonIntoView(d_DeviceWidth);
            }
            
        }

        /// <summary>
        /// This runs on the main thread because setting CurrentPage and scrolling change the UI.
        /// The staff case dereferences p_StaffApprs, which exists only if MultiUser was non-null at
        /// construction.
        /// </summary>
        internal void SwitchPage(AppraisalsPages NewPage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (NewPage)
                {
                    case AppraisalsPages.UserAppraisals:
                        {
                            this.CurrentPage = p_UserApprs;
                            p_UserApprs.ScrollNavButtonIntoView(d_DeviceWidth);
                        }
                        break;
                    case AppraisalsPages.StaffAppraisals:
                        {
                            this.CurrentPage = p_StaffApprs;
                            p_StaffApprs.ScrollNavButtonIntoView(d_DeviceWidth);
                        }
                        break;
                }
            });
        }
    }
}
