/*
 * Saves an incident form and uploads photos for it through two asynchronous callback chains on the
 * incident add/edit page. Saving validates the form and sends every incident field to the
 * InsertUpdateIncident procedure. Its callback then records the returned IncidentId, starts
 * linking documents that were uploaded earlier, and drains l_IncidentExtraFields one item per
 * round trip. Uploading checks camera and photo permissions and reads the chosen image into
 * l_BytesToUpload. It then creates a document record, sends the bytes in numbered base64 chunks,
 * and finishes with EndDocumentUpload, adding the result to l_Docs and l_NewUploadedDocIds. Both
 * chains share i_Incident, so an image uploaded before the incident has an id is only linked after
 * the first successful save, and cht loads the extra fields that the save chain later consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        /// <summary>
        /// Handles both the Save Changes and the Submit buttons. The sender's Text decides which
        /// one it is, and that Text is read again inside the server callback to pick the success
        /// message. Nothing happens unless FormIsValid(true) passes.
        /// </summary>
        void btn_Save_Clicked(object sender, EventArgs e)
        {
            // Becomes true only for Submit. It is sent to the server as the Submitted parameter,
            // as 1 or 0, and it also stops the callback from adding a submit row back.
            bool b_Submit = false;
            var btn = (Button)sender;
            if (FormIsValid(true))
            {
                // Both buttons log the same IncidentAdd activity and differ only in the
                // description string.
                if (btn.Text == "Save Changes")
                {
                    DataManager.RecordActivity(Activities.IncidentAdd, "Incidents - Add Edit - Save Button");
                }
                else if (btn.Text == "Submit")
                {
                    DataManager.RecordActivity(Activities.IncidentAdd, "Incidents - Add Edit - Submit Button");
                    b_Submit = true;
                    // Submitting removes the submit button and grid row index 2 at once, before
                    // the server has replied. The callback only adds a submit row again when
                    // b_Submit is false.
                    g_Container.Children.Remove(f_SubmittedBtnBorder);
                    g_Container.RowDefinitions.RemoveAt(2);
                }

                // Both branches rebuild i_Incident from the form. Only a new incident, where
                // i_Incident is still null, gets CreateId and CreateDate stamped here, using the
                // current user and device local time.
                if (i_Incident != null)
                {
                    i_Incident = GetIncidentViewFromForm();
                }
                else
                {
                    i_Incident = GetIncidentViewFromForm();
                    i_Incident.CreateId = DataManager.MultiUser.MultiUserId;
                    i_Incident.CreateDate = DateTime.Now;
                }

                // A single procedure call carries the whole incident. AmendId is always the
                // current user. Date fields pass an explicit "datetime" type argument, and
                // Submitted is taken from b_Submit rather than from the view.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateIncident", new List<Param>()
                {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("IncidentId", i_Incident.IncidentId),
                    new Param("MultiUserId", i_Incident.MultiUserId),
                    new Param("IncidentDate", "datetime", i_Incident.IncidentDate),
                    new Param("IncidentTime", i_Incident.IncidentTime),
                    new Param("Telephone", i_Incident.Telephone),
                    new Param("InjuredPartyName", i_Incident.InjuredPartyName),
                    new Param("InjuredPartyAddress", i_Incident.InjuredPartyAddress),
                    new Param("InjuredPartyGender", i_Incident.InjuredPartyGender),
                    new Param("InjuredPartyAge", i_Incident.InjuredPartyAge),
                    new Param("InjuredPartyRelationship", i_Incident.InjuredPartyRelationship),
                    new Param("InjuredPartyJobTitle", i_Incident.InjuredPartyJobTitle),
                    new Param("InjuredPartyOffWork", i_Incident.InjuredPartyOffWork),
                    new Param("IncidentLocation", i_Incident.IncidentLocation),
                    new Param("IncidentType", i_Incident.IncidentType),
                    new Param("IncidentDescription", i_Incident.IncidentDescription),
                    new Param("Injury", i_Incident.Injury),
                    new Param("BodyPartInjured", i_Incident.BodyPartInjured),
                    new Param("TreatmentGiven", i_Incident.TreatmentGiven),
                    new Param("TreatmentDetails", i_Incident.TreatmentDetails),
                    new Param("Unconscious", i_Incident.Unconscious),
                    new Param("Rescuscitation", i_Incident.Rescuscitation),
                    new Param("HospitalOver24H", i_Incident.HospitalOver24H),
                    new Param("Witnesses", i_Incident.Witnesses),
                    new Param("WitnessDetails", i_Incident.WitnessDetails),
                    new Param("OtherComments", i_Incident.OtherComments),
                    new Param("Region", i_Incident.Region),
                    new Param("TypeOfIncident", i_Incident.TypeOfIncident),
                    new Param("OffendingPartyName", i_Incident.OffendingPartyName),
                    new Param("OffendingPartyAddress", i_Incident.OffendingPartyAddress),
                    new Param("OffendingPartyGender", i_Incident.OffendingPartyGender),
                    new Param("OffendingPartyAge", i_Incident.OffendingPartyAge),
                    new Param("OffendingPartyRelationship", i_Incident.OffendingPartyRelationship),
                    new Param("OffendingPartyJobTitle", i_Incident.OffendingPartyJobTitle),
                    new Param("OffendingPartyOffWork", i_Incident.OffendingPartyOffWork),
                    new Param("NoFurtherActionDate", "datetime", i_Incident.NoFurtherActionDate),
                    new Param("NoFurtherActionUserId", i_Incident.NoFurtherActionUserId),
                    new Param("WetDry", i_Incident.WetDry),
                    new Param("Lighting", i_Incident.Lighting),
                    new Param("Ambulance", i_Incident.Ambulance),
                    new Param("CCTVRetained", i_Incident.CCTVRetained),
                    new Param("InjuredPartyDOB", "datetime", i_Incident.InjuredPartyDOB),
                    new Param("RiddorReportable", i_Incident.RiddorReportable),
                    new Param("ReportedToAuthorities", i_Incident.ReportedToAuthorities),
                    new Param("ReportedBy", i_Incident.ReportedBy),
                    new Param("HSEIncidentNumber", i_Incident.HSEIncidentNumber),
                    new Param("DateReported", "datetime", i_Incident.DateReported),
                    new Param("Claim", i_Incident.Claim),
                    new Param("ExcessOfClaim", i_Incident.ExcessOfClaim),
                    new Param("PaidByClient", i_Incident.PaidByClient),
                    new Param("KindOfAccident", i_Incident.KindOfAccident),
                    new Param("InjuredPartyTelephone", i_Incident.InjuredPartyTelephone),
                    new Param("InjuredPartyEmail", i_Incident.InjuredPartyEmail),
                    new Param("DirectToHospital", i_Incident.DirectToHospital),
                    new Param("OffWorkSevenDays", i_Incident.OffWorkSevenDays),
                    new Param("PhotoProof", i_Incident.PhotoProof),
                    new Param("FuturePrevention", i_Incident.FuturePrevention),
                    new Param("RiskAssessment", i_Incident.RiskAssessment),
                    new Param("Escalated", i_Incident.Escalated),
                    new Param("EscalatedName", i_Incident.EscalatedName),
                    new Param("SupportCentreNotes", i_Incident.SupportCentreNotes),
                    new Param("ReasonForClosure", i_Incident.ReasonForClosure),
                    new Param("ClosureDuration", i_Incident.ClosureDuration),
                    new Param("Improvements", i_Incident.Improvements),
                    new Param("EOName", i_Incident.EOName),
                    new Param("EOTelephone", i_Incident.EOTelephone),
                    new Param("EOEmail", i_Incident.EOEmail),
                    new Param("EOIssuesRaised", i_Incident.EOIssuesRaised),
                    new Param("EOReportIssued", i_Incident.EOReportIssued),
                    new Param("EORatingScore", i_Incident.EORatingScore),
                    new Param("EORatingGiven", i_Incident.EORatingGiven),
                    new Param("FireBrigade", i_Incident.FireBrigade),
                    new Param("Police", i_Incident.Police),
                    new Param("PubClosure", i_Incident.PubClosure),
                    new Param("ProductName", i_Incident.ProductName),
                    new Param("ProductCode", i_Incident.ProductCode),
                    new Param("ProductDistributor", i_Incident.ProductDistributor),
                    new Param("ProductBatchCode", i_Incident.ProductBatchCode),
                    new Param("ProductUseByDate", "datetime", i_Incident.ProductUseByDate),
                    new Param("ProductDeliveryDate", "datetime", i_Incident.ProductDeliveryDate),
                    new Param("ProductQuantityAffected", i_Incident.ProductQuantityAffected),
                    new Param("ProductQualityIssue", i_Incident.ProductQualityIssue),
                    new Param("ProductReachGuest", i_Incident.ProductReachGuest),
                    new Param("SupplierResponseReceived", i_Incident.SupplierResponseReceived),
                    new Param("PubNotifiedDate", "datetime", i_Incident.PubNotifiedDate),
                    new Param("GuestContacted", i_Incident.GuestContacted),
                    new Param("FoodSubstance", i_Incident.FoodSubstance),
                    new Param("PartyAdults", i_Incident.PartyAdults),
                    new Param("PartyChildren", i_Incident.PartyChildren),
                    new Param("IllAdults", i_Incident.IllAdults),
                    new Param("IllChildren", i_Incident.IllChildren),
                    new Param("Symptoms", i_Incident.Symptoms),
                    new Param("GP", i_Incident.GP),
                    new Param("GPSample", i_Incident.GPSample),
                    new Param("PubTeamIllness", i_Incident.PubTeamIllness),
                    new Param("PubTeamIllnessDesc", i_Incident.PubTeamIllnessDesc),
                    new Param("MealsSold", i_Incident.MealsSold),
                    new Param("EHInvolvement", i_Incident.EHInvolvement),
                    new Param("EHInvolvementDesc", i_Incident.EHInvolvementDesc),
                    new Param("CrimeReference", i_Incident.CrimeReference),
                    new Param("EstimatedLoss", i_Incident.EstimatedLoss),
                    new Param("Machines", i_Incident.Machines),
                    new Param("Weapon", i_Incident.Weapon),
                    new Param("Injured", i_Incident.Injured),
                    new Param("InjuredPartyTitle", i_Incident.InjuredPartyTitle),
                    new Param("GoodwillGesture", i_Incident.GoodwillGesture),
                    new Param("GuestComplaintRefNo", i_Incident.GuestComplaintRefNo),
                    new Param("BDM", i_Incident.BDM),
                    new Param("OM", i_Incident.OM),
                    new Param("OD", i_Incident.OD),
                    new Param("FHSM", i_Incident.FHSM),
                    new Param("AllToNotify", i_Incident.AllToNotify),
                    new Param("Submitted", b_Submit ? 1 : 0),
                    new Param("AlarmActivated", i_Incident.AlarmActivated),
                    new Param("FireCause", i_Incident.FireCause),
                    new Param("Sensitive", i_Incident.Sensitive),
                    new Param("Resolved", i_Incident.Resolved),
                    new Param("BDMNotified", i_Incident.BDMNotified)
                },
                (result) =>
                {
                    try
                    {
                        // A save counts as successful only when exactly one row comes back with a
                        // positive IncidentId. An empty result, several rows, or an id of 0 all go
                        // to the error branch.
                        var returnList = DataManager.DataAccess.GetList<InsertUpdateIncidentResult>(result);
                        if (returnList.Count == 1 && returnList[0].IncidentId > 0)
                        {
                            // The returned id is written back so that a new incident now carries
                            // its server id. The extras chain and document linking below both read
                            // it from i_Incident.
                            i_Incident.IncidentId = returnList[0].IncidentId;
                            // Images uploaded while i_Incident was still null were queued in
                            // l_NewUploadedDocIds. Now that the incident has an id they can be
                            // linked to it.
                            if (l_NewUploadedDocIds.Count > 0)
                            {
                                SaveNextIncidentDocument();
                            }
                            // UI work is posted with Device.BeginInvokeOnMainThread so that it
                            // runs on the main thread, whichever thread delivers this result.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_IncidentNo.FormattedText = new FormattedString()
                                {
                                    Spans =
                                    {
                                        new Span(){ Text = "Incident No: ", ForegroundColor = DataManager.Options.DarkerGrey },
                                        new Span(){ Text = i_Incident.IncidentId.ToString() }
                                    }
                                };
                                lbl_IncidentNo.IsVisible = true;
                                // Turns the button back on after it was disabled at the end of the
                                // click handler.
                                btn_Save.IsEnabled = true;
                                // Asks the parent page to reload its incidents so the new or
                                // changed incident appears there.
                                p_ParentPage.RefreshIncidents();
                                if (btn.Text == "Save Changes")
                                {
                                    DisplayAlert("Success", "Changes Saved", "OK");
                                }
                                else if (btn.Text == "Submit")
                                {
                                    DisplayAlert("Success", "Changes Submitted", "OK");
                                }
                                // Only applies to Loungers branding. A saved but unsubmitted
                                // incident gets a submit row. b_Submit excludes the save that was
                                // just a submit, and Submitted.HasValue excludes incidents that
                                // were already submitted.
                                if (DataManager.Options.BrandingName == "Loungers" && !b_Submit && !i_Incident.Submitted.HasValue)
                                {
                                    AddSubmitRow(g_Container);
                                }
                                // Extras are saved only after the incident has an id, because
                                // SaveNextExtraAnswer writes i_Incident.IncidentId onto each item
                                // it sends.
                                SaveNextExtraAnswer();
                            });
                        }
                        else
                        {
                            // On a failed save the button is re-enabled so the user can try again.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                btn_Save.IsEnabled = true;
                                DisplayAlert("Error", "Error saving changes", "OK");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        DataManager.GenericFaultHandling(ex);
                    }
                });

                // Disabled right after the request is issued, so a second tap cannot start another
                // save while one is pending. Both reply branches of the callback turn it back on.
                btn_Save.IsEnabled = false;
            }
        }

        /// <summary>
        /// Saves the extra fields one at a time. It sends the head of l_IncidentExtraFields, and
        /// SaveIncidentExtrasCompleted removes that item and calls this method again. With three
        /// extras that makes three sequential calls, and the chain ends when the list is empty.
        /// </summary>
        private void SaveNextExtraAnswer()
        {
            if (l_IncidentExtraFields.Count > 0)
            {
                var ie_Extra = l_IncidentExtraFields[0];
                // Extras that do not yet belong to an incident carry IncidentId 0 and receive the
                // saved incident's id here. Items that already have an id keep it.
                if (ie_Extra.IncidentId == 0)
                {
                    ie_Extra.IncidentId = i_Incident.IncidentId;
                }
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateIncidentExtra", new List<Param>()
                {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("Id", ie_Extra.Id),
                    new Param("IncidentId", i_Incident.IncidentId),
                    new Param("Reference", ie_Extra.Reference),
                    new Param("Value", ie_Extra.Value)
                }, SaveIncidentExtrasCompleted);
            }
        }

        private void SaveIncidentExtrasCompleted(IAsyncResult result)
        {
            try
            {
                // Only a single returned row counts as success. Otherwise the head item stays in
                // the list and the chain stops without any message.
                var returnList = DataManager.DataAccess.GetList<IdObj>(result);
                if (returnList.Count == 1)
                {
                    var answerId = returnList[0].Id;
                    var p_Answer = l_IncidentExtraFields[0];
                    // The server id is written onto the head item. For items copied in cht, this
                    // is the same object that l_OriginalReturnedExtraFields holds, so that list
                    // sees the new id as well.
                    p_Answer.Id = answerId;
                    var existingAnswer = l_IncidentExtraFields.FirstOrDefault((a) => a.Id == answerId);
                    if (existingAnswer != null)
                    {
                        existingAnswer.Reference = p_Answer.Reference;
                        existingAnswer.Value = p_Answer.Value;
                    }
                    else
                    {
                        l_IncidentExtraFields.Add(p_Answer);
                    }
                    // Removing the head and recursing is what moves the queue forward, because the
                    // next call always sends whatever is now first.
                    l_IncidentExtraFields.RemoveAt(0);
                    SaveNextExtraAnswer();
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        async void btn_Upload_Clicked(object sender, EventArgs e)
        {
            string s_ImageChoiceResult = null;
            var permissionsGranted = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Photos);
            // The method only continues when both Camera and Photos come back and none of them has
            // a status other than Granted. A denial ends the click without a message.
            if (permissionsGranted.Count == 2 && permissionsGranted.Values.Any(x => x != PermissionStatus.Granted) == false)
            {
                // Cancel, or dismissing the sheet, matches neither option, so nothing further
                // happens.
                var photoAction = await DisplayActionSheet("Select Image", "Cancel", null, "Take Photo", "Pick Photo");
                if (photoAction == "Take Photo")
                {
                    var mediaFile = await DependencyService.Resolve<IMedia>().TakePhotoAsync(new StoreCameraMediaOptions());
                    // The media call's result goes straight to HandleImageUpload, which treats a
                    // null file as no image chosen.
                    HandleImageUpload(mediaFile);
                }
                else if (photoAction == "Pick Photo")
                {
                    var mediaFile = await DependencyService.Resolve<IMedia>().PickPhotoAsync(new PickMediaOptions());
                    HandleImageUpload(mediaFile);
                }
            }
        }

        /// <summary>
        /// Reads the whole image into memory, switches the page into its uploading state, and asks
        /// the server to create a document record. The bytes themselves are sent later, chunk by
        /// chunk, once InsertDocumentCompleted has a document id.
        /// </summary>
        private void HandleImageUpload(Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            // A null file only shows an alert. No state changes and the upload button is left as
            // it was.
            if (mediaFile == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DisplayAlert("Please select an image", "", "OK");
                });
            }
            else
            {
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    mediaFile.GetStream().CopyTo(memoryStream);
                    // The extension comes from the file path, with "jpg" passed to FileExtention,
                    // and is stored with a leading dot, for example ".jpg". The chunk and end
                    // calls strip the dot again.
                    s_UploadFileExtension = "." + mediaFile.Path.FileExtention("jpg");
                    // The bytes are kept in a List<byte> because UploadNextChunk consumes it from
                    // the front. i_TotalBytesToUpload records the starting size before any bytes
                    // are removed.
                    l_BytesToUpload = memoryStream.ToArray().ToList();
                    btn_Upload.IsEnabled = false;
                    i_TotalBytesToUpload = l_BytesToUpload.Count;
                    // Clears the document list and the image strip and shows the spinner. DrawDocs
                    // rebuilds the list when the upload ends or fails.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        btn_Upload.IsEnabled = false;
                        lv_DocList.ItemsSource = null;
                        f_Uploading.IsVisible = true;
                        ai_Uploading.IsVisible = true;
                        ai_Uploading.IsRunning = true;
                        sl_DocImages.Children.Clear();
                    });
                    // Creates the document record under the site's MultiUserId with ItemId 0 and
                    // Active 0. The id returned here is the one later added to
                    // l_NewUploadedDocIds.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>()
                    {
                        new Param("MultiUserId", s_Site.SiteMultiUserId),
                        new Param("DocumentType", "Incident"),
                        new Param("FileName", "MobileUpload" + s_UploadFileExtension),
                        new Param("CreateId", DataManager.MultiUser.MultiUserId),
                        new Param("ItemId", 0),
                        new Param("Active", 0)
                    }, InsertDocumentCompleted);
                    // The media file is disposed after its bytes have been copied into
                    // l_BytesToUpload, so the chunked upload does not read from it.
                    mediaFile.Dispose();
                }
            }
        }

        private void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                var returnList = DataManager.DataAccess.GetList<NewIdObj>(result);
                // The id is reset to 0 first, so an empty or multi-row result is treated the same
                // as a failed insert.
                i_UploadId = 0;
                if (returnList.Count == 1)
                {
                    i_UploadId = returnList[0].NewId;
                }

                if (i_UploadId > 0)
                {
                    // Chunk numbering restarts for each upload. UploadNextChunk increments the
                    // number before sending, so the first chunk is number 1.
                    i_CurrentChunkNo = 0;
                    UploadNextChunk();
                }
                else
                {
                    // On failure the upload button is re-enabled, the document list is redrawn,
                    // and an error alert is shown.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Upload.IsEnabled = true;
                        DrawDocs();
                        DisplayAlert("Error", "Error starting upload", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Each call takes up to i_UploadChunkSize bytes from the front of l_BytesToUpload, sends
        /// them as base64 and removes them, so each round trip shrinks the list. For example, with
        /// a chunk size of 1000 and 2500 bytes, chunks 1, 2 and 3 carry 1000, 1000 and 500 bytes,
        /// and the next call finishes the upload.
        /// </summary>
        private void UploadNextChunk()
        {
            if (l_BytesToUpload.Count > 0)
            {
                var l_CurrentChunkBytes = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();
                // RemoveRange uses the length actually taken, so the last, shorter chunk empties
                // the list exactly.
                l_BytesToUpload.RemoveRange(0, l_CurrentChunkBytes.Length);
                i_CurrentChunkNo++;
                DataManager.DataAccess.GetData("UploadFilePart", new List<Param>()
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId),
                    new Param("Extension", s_UploadFileExtension.Replace(".", "")),
                    new Param("Container", "documents"),
                    new Param("ChunkNo", i_CurrentChunkNo),
                    new Param("BytesBase64String", Convert.ToBase64String(l_CurrentChunkBytes))
                }, UploadFilePartCompleted);
            }
            else
            {
                // This is reached only once every chunk has reported Success, because each
                // following chunk is started from UploadFilePartCompleted.
                DataManager.DataAccess.GetData("EndDocumentUpload", new List<Param>()
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId),
                    new Param("FileExtension", s_UploadFileExtension.Replace(".", ""))
                }, EndDocumentUploadCompleted);
            }
        }

        private void EndDocumentUploadCompleted(IAsyncResult result)
        {
            try
            {
                // A non-blank string result is taken as the file's AzureUrl and marks the upload
                // as complete.
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);
                if (!String.IsNullOrWhiteSpace(sr.Value))
                {
                    // The new document id is queued for linking to the incident, and the save
                    // callback checks this same list.
                    l_NewUploadedDocIds.Add(i_UploadId);
                    // The document is added locally with the returned URL so DrawDocs can show the
                    // new image without reloading from the server.
                    l_Docs.Add(new Documents()
                    {
                        Active = 1,
                        AzureUrl = sr.Value,
                        CreateId = DataManager.MultiUser.MultiUserId,
                        DefaultDocument = 0,
                        DocumentId = i_UploadId,
                        DocumentType = "Incident",
                        FileName = "MobileUpload" + s_UploadFileExtension,
                        ItemId = 0,
                        MultiUserId = s_Site.SiteMultiUserId,
                        UploadDate = DateTime.Now
                    });
                    if (i_Incident != null) // If editing, save document straight away instead of waiting until "Save Changes"
                    {
                        SaveNextIncidentDocument();
                    }
                    // Re-enables uploading and redraws the documents now that the upload has
                    // finished.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Upload.IsEnabled = true;
                        DrawDocs();
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the end result re-enables uploading, redraws the
                // documents, and shows the exception message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Upload.IsEnabled = true;
                    DrawDocs();
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Continues the chunk chain. Only the exact string "Success" starts the next chunk. Any
        /// other text is shown as the failure reason, a blank result shows Unknown Error, and an
        /// exception shows its full text. In each failure case the chain stops and the upload
        /// button is re-enabled.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_Upload.IsEnabled = true;
                            DrawDocs();
                            DisplayAlert("Upload Failed", sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Upload.IsEnabled = true;
                        DrawDocs();
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Upload.IsEnabled = true;
                    DrawDocs();
                    DisplayAlert("Upload Failed", ex.ToString(), "OK");
                });
            }
        }

        /// <summary>
        /// Row model for the document list. It inherits Documents and adds display properties:
        /// TitleText is the file name, DescriptionText is always empty, the colours are settable,
        /// and Spacing is a zero absolute length.
        /// </summary>
        public class ListViewItemDocument : Documents
        {
            public string TitleText
            {
                get
                {
                    return this.FileName;
                }
            }
            public string DescriptionText
            {
                get
                {
                    return "";
                }
            }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }

            public GridLength Spacing
            {
                get
                {
                    return new GridLength(0, GridUnitType.Absolute);
                }
            }
        }

        /// <summary>
        /// Receives the incident's extra fields and keeps the returned list in
        /// l_OriginalReturnedExtraFields. A separate list in l_IncidentExtraFields is the one the
        /// save queue drains. ToList copies the list but not its items, so both lists hold the same
        /// objects.
        /// </summary>
        private void cht(IAsyncResult result)
        {
            try
            {
                l_OriginalReturnedExtraFields = DataManager.DataAccess.GetList<IncidentExtras>(result);
                l_IncidentExtraFields = l_OriginalReturnedExtraFields.ToList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The form is filled on the main thread once both extras lists are in place.
                    LoadIncident(i_Incident);
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}
