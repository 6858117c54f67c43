/*
 * Fills, clears and shows parts of the incident add/edit page. LoadIncidentExtraFields copies
 * stored extra values, matched by their Reference key, into the form's controls, but only when
 * b_LoungersIncident is set. ResetAddEditIncidentForm returns controls to empty text, selection
 * index 0 and the current date or time. Loading touches only fields that have a stored value, so
 * any control it skips keeps whatever the reset or earlier input left in it. GetDocs fetches the
 * incident's documents in the background and stores them in l_Docs. DrawDocs then runs on the main
 * thread and splits them into tappable image thumbnails and rows in a document list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Plugin.Media;
using FFImageLoading.Forms;
using Plugin.Geolocator;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        // ----------------------------- EXTRA INCIDENT FIELDS ---------------
        private void LoadIncidentExtraFields()
        {
            // update extra fields on the incident form
            if (b_LoungersIncident)
            {
                // Entries whose Value is null are filtered out here, so their controls are left as
                // they were. Every branch below can therefore read f.Value without a null check of
                // its own.
                foreach (IncidentExtras f in l_IncidentExtraFields.Where(w => w.Value != null))
                {
                    // Matching on Reference is exact and case-sensitive. Keys not listed are
                    // ignored. If two entries share a key, the later one in l_IncidentExtraFields
                    // overwrites the earlier one.
                    switch (f.Reference)
                    {
                        case "OthersInPartyNotAffected":
                            txt_ComplaintOthersAffected.Text = f.Value;
                            break;

                        case "CommonFactorsBeforeEating":
                            // Yes/no radio groups use index 1 for "Yes" and index 2 for "No",
                            // leaving index 0 as the unanswered state set by the reset. Any other
                            // string, including "yes" in lower case, leaves the current selection
                            // untouched.
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_AnythingInCommon.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_AnythingInCommon.SelectedIndex = 2;
                            }
                            break;

                        case "CommonFactorsBeforeEatingDetails":
                            txt_AnythingInCommon.Text = f.Value;
                            break;

                        case "WhenWasItEaten":
                            txt_EatenWhen.Text = f.Value;
                            break;

                        case "WhoMadeItAndWhen":
                            txt_FoodMadeInHouse.Text = f.Value;
                            break;

                        case "FoodPrepStopped":
                            // Same mapping as the other yes/no groups: "Yes" gives index 1, "No"
                            // gives index 2, and anything else changes nothing.
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_FoodprepCeased.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_FoodprepCeased.SelectedIndex = 2;
                            }
                            break;

                        case "AreTheyRelatedorWorkTogether":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_Related.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_Related.SelectedIndex = 2;
                            }
                            break;

                        case "OnSiteTime":
                            // The stored time is read by position: characters 0–1 are hours and
                            // 3–4 are minutes, and the character at index 2 is never checked. For
                            // example, "14:30" gives TimeSpan(14, 30, 0). A value shorter than
                            // five characters makes Substring throw ArgumentOutOfRangeException,
                            // and non-digits make int.Parse throw FormatException. Neither
                            // exception is caught in this method.
                            tmp_GuestOnsiteTime.Time = new TimeSpan(int.Parse(f.Value.Substring(0, 2)), int.Parse(f.Value.Substring(3, 2)), 0);
                            break;

                        case "OnSiteDuration":
                            txt_GuestDuration.Text = f.Value;
                            break;

                        case "GPOutCome":
                            txt_GPOutcomes.Text = f.Value;
                            break;

                        case "IsAnyoneInHospital":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_Hospitalised.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_Hospitalised.SelectedIndex = 2;
                            }
                            break;

                        case "WhoIsInHospital":
                            txt_Hospitalised.Text = f.Value;
                            break;

                        case "IsAnyoneUnderMedicalTreatment":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_MedicalTreatment.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_MedicalTreatment.SelectedIndex = 2;
                            }
                            break;

                        case "WhoIsUnderMedicalTreatment":
                            txt_MedicalTreatment.Text = f.Value;
                            break;

                        case "SimilarPreviousDaySales":
                            txt_MealsSoldPrevious.Text = f.Value;
                            break;

                        case "SimilarFollowingDaySales":
                            txt_MealsSoldFollowing.Text = f.Value;
                            break;

                        // Samples, analysis, results, EHO and NSF answers follow the same mapping:
                        // "Yes" gives index 1, "No" gives index 2. Their free-text detail fields
                        // are separate keys and are filled independently of the radio answer.
                        case "AreSamplesAvailableForExamination":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_Samples.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_Samples.SelectedIndex = 2;
                            }
                            break;

                        case "SamplesForExaminationDetails":
                            txt_Samples.Text = f.Value;
                            break;

                        case "HaveSamplesBeenTakenAwayForAnalysis":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_SampleAnalysis.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_SampleAnalysis.SelectedIndex = 2;
                            }
                            break;

                        case "HaveResultsBeenIssued":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_Results.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_Results.SelectedIndex = 2;
                            }
                            break;

                        case "ResultsIssuedDetails":
                            txt_Results.Text = f.Value;
                            break;

                        case "IsEHOInvolved":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_EHOLoungers.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_EHOLoungers.SelectedIndex = 2;
                            }
                            break;

                        case "EHOInvolvementDetails":
                            txt_EHOLoungers.Text = f.Value;
                            break;

                        case "NSFVisit":
                            if (f.Value != null && f.Value == "Yes")
                            {
                                rb_NSF.SelectedIndex = 1;
                            }
                            else if (f.Value != null && f.Value == "No")
                            {
                                rb_NSF.SelectedIndex = 2;
                            }
                            break;
                    }
                }
            }
        }

        // ----------------------------- MANUAL INCIDENT FORM PROPERTIES AND METHODS
        private void ResetAddEditIncidentForm()
        {
            // Common fields are cleared first. The incident date uses DateTime.Now.Date, so its
            // time part is midnight, while the time picker takes the current time of day.
            txt_Telephone.Text = ""; dtp_IncidentDate.Date = DateTime.Now.Date; cbo_IncidentTime.Time = DateTime.Now.TimeOfDay; txt_IPName.Text = ""; txt_IPAddress.Text = ""; rb_IPSex.SelectedIndex = 0;
            txt_IPAge.Text = ""; cbo_IPRelationship.SelectedIndex = 0; txt_IPRelationshipOther.Text = ""; txt_IPJobTitle.Text = ""; rb_IPOffWork.SelectedIndex = 0; txt_OPName.Text = ""; txt_OPAddress.Text = "";
            rb_OPSex.SelectedIndex = 0; txt_OPAge.Text = ""; cbo_OPRelationship.SelectedIndex = 0; txt_OPRelationshipOther.Text = ""; txt_OPJobTitle.Text = ""; rb_OPOffWork.SelectedIndex = 0;
            // cbo_IncidentType has its Items removed instead of its selection reset, so the picker
            // has no options at all until items are added to it again.
            cbo_Location.SelectedIndex = 0; txt_LocationOther.Text = ""; cbo_IncidentType.Items.Clear(); txt_IncidentTypeOther.Text = ""; cbo_TypeOfIncident.SelectedIndex = 0; txt_TypeOfIncidentOther.Text = "";

            txt_AccidentDescription.Text = "";
            txt_FireDescription.Text = "";
            txt_ClosureDescription.Text = "";
            txt_SecurityDescription.Text = "";
            txt_ForeignBodyComplaint.Text = "";
            txt_FoodPoisoningDescription.Text = "";
            cbo_InjuryOccurred.SelectedIndex = 0;
            txt_InjuryOccurredOther.Text = "";
            acb_BodyPartInjured.SelectedIndex = 0;
            txt_BodyPartInjuredOther.Text = "";
            cbo_TreatmentGiven.SelectedIndex = 0;
            txt_TreatmentDetails.Text = "";
            rb_IPUnconscious.SelectedIndex = 0;
            rb_IPResuscitation.SelectedIndex = 0;
            rb_IPHospital24.SelectedIndex = 0;
            rb_Witnesses.SelectedIndex = 0;
            txt_WitnessDetails.Text = "";

            // Setting ItemsSource to null empties the non-image document list that DrawDocs fills.
            lv_DocList.ItemsSource = null;
            txt_OtherInformation.Text = "";

            // The save button is turned back on here, so a form that was reset can be saved again.
            btn_Save.IsEnabled = true;

            // Fields that only exist on this form variant are reset only when b_LoungersIncident
            // is set. This is the same flag that gates LoadIncidentExtraFields.
            if (b_LoungersIncident)
            {
                cbo_ComplaintType.SelectedIndex = 0;
                txt_FoodPoisoningDescription.Text = "";
                txt_IncidentFoodDrinkDescription.Text = "";
                txt_ComplaintOthersAffected.Text = "";
                rb_AnythingInCommon.SelectedIndex = 0;
                txt_AnythingInCommon.Text = "";
                txt_EatenWhen.Text = "";
                cbo_SupplierOptions.SelectedIndex = 0;
                txt_FoodMadeInHouse.Text = "";
                txt_BatchCodeUseBy.Text = "";
                // This date gets DateTime.Now including the time of day, unlike the incident date
                // above, which is truncated with .Date.
                dtp_BatchCodeUseBy.Date = DateTime.Now;
                rb_FoodprepCeased.SelectedIndex = 0;
                cbo_ClosurePremises.SelectedIndex = 0;
                txt_ClosurePremisesOther.Text = "";
                txt_IncidentOccurrenceOther.Text = "";
                rb_FireBrigade.SelectedIndex = 0;
                rb_PubClosed.SelectedIndex = 0;
                txt_ExpectedClosure.Text = "";
                txt_FireExpectedClosure.Text = "";
                cbo_IncidentSecurityType.SelectedIndex = 0;
                rb_Police.SelectedIndex = 0;
                txt_CrimeRef.Text = "";
                txt_KindOfAccidentOther.Text = "";
                txt_KindOfAccidentHeight.Text = "";

                // Only a choice above 0 is reset. A picker with nothing selected (index -1) or
                // already at 0 is left alone.
                if (cbo_KindOfAccident.SelectedIndex > 0)
                {
                    cbo_KindOfAccident.SelectedIndex = 0;
                }

                rb_InjurySustained.SelectedIndex = 0;
                cbo_ClosureReason.SelectedIndex = 0;
                txt_GuestDuration.Text = "";
                txt_ClosureDescription.Text = "";
                txt_PremisesOpen.Text = "";
                txt_PreventAgain.Text = "";
                rb_HygieneScore.SelectedIndex = 0;
                cbo_HygieneRating.SelectedIndex = 0;
                txt_VisitorDesc.Text = "";
                txt_VisitorName.Text = "";
                txt_VisitorTelephone.Text = "";
                txt_VisitorEmail.Text = "";
                txt_VisitOther.Text = "";
                txt_VisitorIssues.Text = "";
                rb_GuestVisitGP.SelectedIndex = 0;
                rb_Results.SelectedIndex = 0;
                cbo_IPRelationship.SelectedIndex = 0;
                txt_IPName.Text = "";
                txt_IPAge.Text = "";
                txt_IPJobTitle.Text = "";
                txt_IPRelationshipOther.Text = "";
                txt_IPAddress.Text = "";
                rb_Hospitalised.SelectedIndex = 0;
                rb_IPResuscitation.SelectedIndex = 0;
                rb_IPHospital24.SelectedIndex = 0;
                rb_IPUnconscious.SelectedIndex = 0;
                txt_FoodDrinkName.Text = "";
                txt_FoodDrinkCode.Text = "";
                cbo_Supplier.SelectedIndex = 0;
                dtp_FoodDrinkDelivery.Date = DateTime.Now;
                txt_FoodDrinkQuantity.Text = "";
                txt_IncidentFoodDrinkDescription.Text = "";
                txt_FoodPoisoningDescription.Text = "";
                txt_ForeignBodyComplaint.Text = "";
                cbo_ForeignBodyType.SelectedIndex = 0;
                txt_ForeignBodyOther.Text = "";
                rb_ReachGuest.SelectedIndex = 0;
                txt_GuestName.Text = "";
                txt_GuestAddress.Text = "";
                txt_GuestTelephone.Text = "";
                txt_GuestEmail.Text = "";
                rb_GuestContacted.SelectedIndex = 0;
                txt_GuestPartyAdult.Text = "";
                txt_GuestPartyChild.Text = "";
                txt_GuestIllAdult.Text = "";
                txt_GuestIllChild.Text = "";
                rb_Related.SelectedIndex = 0;
                txt_GuestSymptoms.Text = "";
                // The on-site time starts at the current time of day. LoadIncidentExtraFields
                // replaces it only when an OnSiteTime value is stored.
                tmp_GuestOnsiteTime.Time = DateTime.Now.TimeOfDay;
                txt_GuestDuration.Text = "";
                rb_GuestVisitGP.SelectedIndex = 0;
                txt_GPOutcomes.Text = "";
                rb_GPSample.SelectedIndex = 0;
                rb_Illness.SelectedIndex = 0;
                txt_Illness.Text = "";
                txt_SimilarMeals.Text = "";
                rb_EHO.SelectedIndex = 0;
                txt_EHO.Text = "";
                rb_EHOLoungers.SelectedIndex = 0;
                txt_EHOLoungers.Text = "";
                txt_Hospitalised.Text = "";
                rb_MedicalTreatment.SelectedIndex = 0;
                txt_MedicalTreatment.Text = "";
                txt_MealsSoldPrevious.Text = "";
                txt_MealsSoldFollowing.Text = "";
                rb_IncidentCaptured.SelectedIndex = 0;
                rb_Photographs.SelectedIndex = 0;
                rb_Witnesses.SelectedIndex = 0;
                txt_FollowUpDescription.Text = "";
                rb_RiskAssessment.SelectedIndex = 0;
                rb_Samples.SelectedIndex = 0;
                rb_SampleAnalysis.SelectedIndex = 0;
                txt_Samples.Text = "";
                rb_Results.SelectedIndex = 0;
                rb_Issues.SelectedIndex = 0;
                txt_Results.Text = "";
                rb_NSF.SelectedIndex = 0;
                txt_NatureIssuesOther.Text = "";
            }
        }

        /// <summary>
        /// The request is keyed by the current session and i_Incident.IncidentId, so i_Incident
        /// must be set before this is called. The callback may run off the UI thread, which is why
        /// drawing is handed back to the main thread below.
        /// </summary>
        private void GetDocs()
        {
            DataManager.DataAccess.GetData("GetAzureIncidentDocuments", new List<Param>
                                            {
                                                new Param("Session",DataManager.SessionId),
                                                new Param("IncidentId",i_Incident.IncidentId)
                                            }, result =>
            {
                try
                {
                    // The parsed list replaces l_Docs as a whole. DrawDocs reads that field and
                    // never takes a parameter, so it always draws whatever the last completed
                    // fetch stored.
                    l_Docs = DataManager.DataAccess.GetList<Documents>(result, true, null);
                    // DrawDocs changes visible controls, so it is queued on the main thread and
                    // not run on the callback's thread.
                    Device.BeginInvokeOnMainThread(DrawDocs);
                }
                catch (Exception ex)
                {
                    // If parsing throws, l_Docs keeps its previous value and DrawDocs is not
                    // queued. The upload indicators then stay in whatever state they were in.
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        /// <summary>
        /// Hides the upload progress frame and spinner, then rebuilds both document views from
        /// l_Docs. Images become thumbnails, newest first, and other files become list rows. A null
        /// l_Docs, or a document with a null FileName, would throw NullReferenceException inside
        /// the filters.
        /// </summary>
        private void DrawDocs()
        {
            f_Uploading.IsVisible = false;
            ai_Uploading.IsVisible = false;
            ai_Uploading.IsRunning = false;

            // Existing thumbnails are removed first, so calling DrawDocs again does not add a
            // second copy of each image.
            sl_DocImages.Children.Clear();

            // The extension test lower-cases the name first, so "Photo.JPG" becomes "photo.jpg"
            // and is treated as an image, while "scan.pdf" goes to the list. Images are ordered by
            // UploadDate, latest first.
            foreach (Documents d in l_Docs.Where(w => w.FileName.ToLower().EndsWith(".jpg") || w.FileName.ToLower().EndsWith(".jpeg") || w.FileName.ToLower().EndsWith(".png")).OrderByDescending(o => o.UploadDate))
            {
                CachedImageExtended cachedimage = new CachedImageExtended
                {
                    Source = HelperMethods.GetUrl(d.AzureUrl),
                    DownsampleToViewSize = true
                };

                // Each thumbnail is given a height equal to the page's Width at the moment
                // DrawDocs runs. Later size changes do not update it.
                cachedimage.HeightRequest = Width;

                cachedimage.DownsampleToViewSize = true;
                // Each pass of the foreach gets its own d, so every thumbnail's tap command opens
                // the document it was built for and not the last one in the loop.
                cachedimage.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(x =>
                    {
                        // The tap is logged as a navigation activity, with the DocumentId in the
                        // text, before the viewer page is built.
                        DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Incidents - Add Edit - Document Selected - DocumentId:" + d.DocumentId.ToString());
                        ContentPage p_Image = new ContentPage { Title = "View Image", BackgroundColor = DataManager.Options.PageBackground };

                        MyWebViewFullScreen wv_image = new Bravatec.Xamarin.Forms.MyWebViewFullScreen { BackgroundColor = DataManager.Options.PageBackground };
                        p_Image.Content = wv_image;

                        // PushAsync is not awaited, so the web view's Source is assigned after
                        // navigation has started. The page is shown first and the image loads into
                        // it afterwards.
                        Navigation.PushAsync(p_Image);

                        // Two HTML wrappers embed the same image URL directly in the img src. The
                        // first fits the image inside the page using max-height and max-width,
                        // centred. The second stretches it to the full page width and lets the
                        // height follow.
                        string centredImageHtml = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #ffffff; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; top:0px;left:0px;right:0px;bottom:0px;position:absolute; } </style></head><body><div style=\"position:absolute;left:0px;top:0px;width:100%;text-align:center;bottom:0px;vertical-align:middle;\"><img style=\"transform: rotate(0deg); -webkit-transform: rotate(0deg);display:block;max-height:100%;max-width:100%;margin-left:auto;margin-right:auto;\" src=\"" + HelperMethods.GetUrl(d.AzureUrl) + "\" /></div></body></html>";
                        string fullWidthImageHtml = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%; transform: rotate(0eg); -webkit-transform: rotate(0deg);\" src=\"" + HelperMethods.GetUrl(d.AzureUrl) + "\" /></div></body></html>";
                        // Android gets the fit-inside-the-page layout, and every other platform
                        // gets the full-width one.
                        if (Device.OS == TargetPlatform.Android)
                        {
                            wv_image.Source = new HtmlWebViewSource { Html = centredImageHtml };
                        }
                        else
                        {
                            wv_image.Source = new HtmlWebViewSource { Html = fullWidthImageHtml };
                        }
                    })
                });

                sl_DocImages.Children.Add(cachedimage);
            }

            // c_AlternatingRowColour is set before the rows are built, and each row's
            // BackgroundColour is read from the AlternatingRowColour property.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            List<ListViewItemDocument> l_viewItems = new List<ListViewItemDocument>();

            // This is the exact complement of the image filter, so each document lands in exactly
            // one of the two views. Unlike the thumbnails, these rows keep the order of l_Docs.
            foreach (Documents d in l_Docs.Where(w => !w.FileName.ToLower().EndsWith(".jpg") && !w.FileName.ToLower().EndsWith(".jpeg") && !w.FileName.ToLower().EndsWith(".png")))
            {
                // The document's fields are copied one by one into a list item, with the row's
                // text and background colours added for display.
                l_viewItems.Add(new ListViewItemDocument
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = AlternatingRowColour,
                    Active = d.Active,
                    AzureUrl = d.AzureUrl,
                    CreateId = d.CreateId,
                    DefaultDocument = d.DefaultDocument,
                    DocumentId = d.DocumentId,
                    DocumentType = d.DocumentType,
                    FileName = d.FileName,
                    ItemId = d.ItemId,
                    MultiUserId = d.MultiUserId,
                    UploadDate = d.UploadDate
                });
            }

            // A new list is assigned on every call, so the list view shows only the latest fetch.
            lv_DocList.ItemsSource = l_viewItems;
        }

        // ------------------------ STACK LAYOUT HELPER METHODS ---------------
        private void AddSpacer(StackLayout Stack)
        {
            // Adds 8 units of transparent vertical gap. The StackLayout's own Spacing is still
            // added between children as well.
            Stack.Children.Add(new BoxView { HeightRequest = 8, BackgroundColor = DataManager.Options.Transparent });
        }

        private void AddDivider(StackLayout Stack)
        {
            // A divider is three BoxViews: 5 units of transparent space, a 1-unit dark grey line,
            // then 5 more units of space. That makes 11 units plus the stack's spacing between the
            // three children.
            Stack.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });
            Stack.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = DataManager.Options.DarkGrey });
            Stack.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });
        }
    }
}
