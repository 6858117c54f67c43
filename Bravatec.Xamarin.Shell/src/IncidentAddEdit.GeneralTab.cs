/*
 * Rebuilds the General tab of the incident add/edit page by clearing the sl_General stack and
 * appending read-only header labels followed by input controls. The header says who entered the
 * incident and when, taking values from i_Incident when it is set and otherwise from the current
 * multi-user and today's date, as for a new entry. A site line is shown only for each s_Site
 * property that is non-blank. The input controls are kept in the class's fields (txt_Telephone,
 * dtp_IncidentDate, cbo_IncidentTime, cbo_TypeOfIncident, txt_TypeOfIncidentOther) so that other
 * parts of the partial class can reach them. The type picker is wired to its change handler before
 * its index is set to the placeholder.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Media;
using Plugin.Media.Abstractions;
using FFImageLoading.Forms;
using FFImageLoading;
using Plugin.Geolocator.Abstractions;
using Plugin.DownloadManager;
using PCLStorage;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        private void BuildGeneralTab() {
            // Clearing first lets this method run again without stacking duplicate controls, and
            // each run replaces the input fields with new instances.
            sl_General.Children.Clear();

            // Entered by
            string s_EnteredAndByAndOn = "Entered";
            // An existing incident with a blank EnteredBy gets no " by" part at all. Only a new
            // incident (i_Incident null) falls back to the current user's first name and surname.
            if (i_Incident != null && !String.IsNullOrWhiteSpace(i_Incident.EnteredBy)) {
                s_EnteredAndByAndOn += " by " + i_Incident.EnteredBy;
            } else if (i_Incident == null) {
                s_EnteredAndByAndOn += " by " + DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }
            // The position in brackets comes only from an existing incident, so for a new entry
            // the header reads like "Entered by First Surname on dd-MM-yyyy" with no position.
            if (i_Incident != null && !String.IsNullOrWhiteSpace(i_Incident.EnteredByPosition)) {
                s_EnteredAndByAndOn += " (" + i_Incident.EnteredByPosition + ")";
            }

            // An existing incident without a CreateDate gets no " on" part, and only a new
            // incident falls back to today's date.
            if (i_Incident != null && i_Incident.CreateDate.HasValue) {
                s_EnteredAndByAndOn += " on " + i_Incident.CreateDate.Value.ToString("dd-MM-yyyy");
            } else if (i_Incident == null) {
                s_EnteredAndByAndOn += " on " + DateTime.Now.ToString("dd-MM-yyyy");
            }

            sl_General.Children.Add(new Label() {
                Text = s_EnteredAndByAndOn,
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkerGrey
            });

            // The incident number label is always added to the stack but starts hidden. It is
            // filled with IncidentId and made visible only when an existing incident is loaded.
            lbl_IncidentNo = new Label() {
                IsVisible = false,
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            };

            sl_General.Children.Add(lbl_IncidentNo);
            if (i_Incident != null) {
                lbl_IncidentNo.FormattedText = new FormattedString() {
                    Spans = {
                        new Span(){ Text = "Incident No: " , ForegroundColor = DataManager.Options.DarkerGrey },
                        new Span(){ Text = i_Incident.IncidentId.ToString() }
                    }
                };
                lbl_IncidentNo.IsVisible = true;
            }

            // Nothing about the site is shown when s_Site is null, and each of the three lines is
            // added independently when its value is non-blank.
            if (s_Site != null) {
                if (!String.IsNullOrWhiteSpace(s_Site.SiteNo)) {
                    sl_General.Children.Add(new Label() {
                        FormattedText = new FormattedString() {
                            Spans = {
                                new Span(){ Text = "Site No: ", ForegroundColor = DataManager.Options.DarkerGrey },
                                new Span(){ Text = s_Site.SiteNo }
                            }
                        },
                        FontSize = DataManager.Options.SmallTextSize,
                        TextColor = DataManager.Options.DarkText
                    });
                }

                if (!String.IsNullOrWhiteSpace(s_Site.SiteName)) {
                    sl_General.Children.Add(new Label() {
                        FormattedText = new FormattedString() {
                            Spans = {
                                new Span(){ Text = "Premises: ", ForegroundColor = DataManager.Options.DarkerGrey },
                                new Span(){ Text = s_Site.SiteName }
                            }
                        },
                        FontSize = DataManager.Options.SmallTextSize,
                        TextColor = DataManager.Options.DarkText
                    });
                }

                if (!String.IsNullOrWhiteSpace(s_Site.Address)) {
                    sl_General.Children.Add(new Label() {
                        FormattedText = new FormattedString() {
                            Spans = {
                                new Span(){ Text = "Address: \r\n", ForegroundColor = DataManager.Options.DarkerGrey },
                                new Span(){ Text = s_Site.Address.Replace(", ", "\r\n") }
                            }
                        },
                        FontSize = DataManager.Options.SmallTextSize,
                        TextColor = DataManager.Options.DarkText
                    });
                }
            }

            // Telephone
            AddDivider(sl_General);

            sl_General.Children.Add(new Label() {
                Text = "Telephone:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Only iOS tablets get the Telephone keyboard, and every other device and idiom gets
            // the Numeric keyboard.
            txt_Telephone = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet ? Keyboard.Telephone : Keyboard.Numeric)
            };
            sl_General.Children.Add(txt_Telephone);
            AddSpacer(sl_General);

            sl_General.Children.Add(new Label() {
                Text = "Incident Date:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // The date defaults to today, and MaximumDate set to today stops a future date from
            // being picked.
            dtp_IncidentDate = new DatePickerExtended() {
                Format = "dd/MM/yyyy",
                Date = DateTime.Now.Date,
                MaximumDate = DateTime.Now.Date,
                TextColor = DataManager.Options.InputTextColor,
                BackgroundColor = DataManager.Options.InputBackgroundColor
            };
            sl_General.Children.Add(dtp_IncidentDate);
            AddSpacer(sl_General);

            sl_General.Children.Add(new Label() {
                Text = "Incident Time:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // The time defaults to the current time of day and has no upper limit, so a later time
            // than now can be chosen for today's date.
            cbo_IncidentTime = new TimePickerExtended() {
                Time = DateTime.Now.TimeOfDay,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            sl_General.Children.Add(cbo_IncidentTime);
            AddSpacer(sl_General);

            sl_General.Children.Add(new Label() {
                Text = "Type of Incident:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            cbo_TypeOfIncident = new PickerExtended() {
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            // Index 0 is the placeholder, so real types start at index 1. Each branch adds eight
            // entries, and the same index means a different type depending on b_LoungersIncident.
            cbo_TypeOfIncident.Items.Add("-- Please Select --");
            if (b_LoungersIncident) {
                cbo_TypeOfIncident.Items.Add("Supplier Issue");
                cbo_TypeOfIncident.Items.Add("Accident/Incident");
                cbo_TypeOfIncident.Items.Add("Closure of Premises");
                cbo_TypeOfIncident.Items.Add("Enforcement Officer Visit");
                cbo_TypeOfIncident.Items.Add("Fire or Dangerous Occurrence");
                cbo_TypeOfIncident.Items.Add("Food Poisoning/Allergy");
                cbo_TypeOfIncident.Items.Add("Foreign Body Complaint");
                cbo_TypeOfIncident.Items.Add("Security/Violence");
            } else {
                cbo_TypeOfIncident.Items.Add("Health & Safety Accident/Incident");
                cbo_TypeOfIncident.Items.Add("Crime/Violence");
                cbo_TypeOfIncident.Items.Add("Property Damage");
                cbo_TypeOfIncident.Items.Add("Food Related");
                cbo_TypeOfIncident.Items.Add("Fire");
                cbo_TypeOfIncident.Items.Add("Medical Condition");
                cbo_TypeOfIncident.Items.Add("Enforcement Visit");
                cbo_TypeOfIncident.Items.Add("Other (please specify)");
            }
            sl_General.Children.Add(cbo_TypeOfIncident);
            // The free-text "Other" entry starts hidden and sits directly below the picker in the
            // stack.
            txt_TypeOfIncidentOther = new Entry() {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            sl_General.Children.Add(txt_TypeOfIncidentOther);

            // The handler is attached before SelectedIndex is set because moving the picker from
            // its default of -1 to 0 raises SelectedIndexChanged, and this way the handler also
            // runs for the initial placeholder state.
            cbo_TypeOfIncident.SelectedIndexChanged += cbo_TypeOfIncident_SelectionChanged;
            cbo_TypeOfIncident.SelectedIndex = 0;
        }
    }
}
